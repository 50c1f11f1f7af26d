namespace My.General
{
    /// <summary>
    /// 共享的空数组
    /// </summary>
    public static class CEmptyArray<T>
    {
        public static readonly T[] EmptyArray = new T[0];
    }
}
