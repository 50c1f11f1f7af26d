/*
 * Builds the addresses of the application's HTML pages and help files. Page addresses join a root,
 * taken from configuration or from a fallback built on VIRTUAL_HOST_NAME, with a fixed page name.
 * The root is chosen once, in the constructor. Help files are joined to the application path
 * instead.
 */
using System.Runtime.CompilerServices;
using My.General;

namespace CloudBiddingFileTool.Class
{
	internal class CUriLocalConfig
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CUriLocalConfig()
		{
			string htmlUri = gPublic.gConfig.GetHtmlUri();
			if (string.IsNullOrEmpty(htmlUri))
			{
				// A null or empty configured value falls back to the root the static constructor
				// builds from VIRTUAL_HOST_NAME.
				htmlUri = CUriLocalConfig.URI_ROOT_LOCAL;
			}
			this.URI_ROOT = htmlUri;
		}

		public string LoginURI
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Plain concatenation, so the root must end with a separator. The fallback root
				// does.
				return this.URI_ROOT + CUriLocalConfig.URI_LOGIN;
			}
		}

		public string UploadStatusURI
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.URI_ROOT + CUriLocalConfig.URI_Upload_Status;
			}
		}

		public string MainURI
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.URI_ROOT + CUriLocalConfig.URI_MAIN;
			}
		}

		public string HelpURI
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// The help page changes with gAgent.IsCalroBex. The path is joined to GetAppPath()
				// without adding a separator.
				return CPublic.GetAppPath() + (gPublic.gAgent.IsCalroBex ? CUriLocalConfig.URI_HELP_TY : CUriLocalConfig.URI_HELP);
			}
		}

		public string HelpURIFaP
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return CPublic.GetAppPath() + CUriLocalConfig.URI_HELP_FaP;
			}
		}

		public string HelpURIFaPMp4
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return CPublic.GetAppPath() + CUriLocalConfig.URI_HELP_FaPMp4;
			}
		}

		private string URI_ROOT
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._URI_ROOT;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this._URI_ROOT = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static CUriLocalConfig()
		{
			CUriLocalConfig.VIRTUAL_HOST_NAME = "wzw";
			// The fallback root is derived from VIRTUAL_HOST_NAME, so changing the host name
			// changes the fallback too. The page names below are relative and are always appended
			// to a root or to the application path.
			CUriLocalConfig.URI_ROOT_LOCAL = "http://" + CUriLocalConfig.VIRTUAL_HOST_NAME + ".com/";
			CUriLocalConfig.URI_LOGIN = "login.html";
			CUriLocalConfig.URI_Upload_Status = "upload_status.html";
			CUriLocalConfig.URI_MAIN = "main.html";
			CUriLocalConfig.URI_HELP = "help.html";
			CUriLocalConfig.URI_HELP_TY = "help-ty.html";
			CUriLocalConfig.URI_HELP_FaP = "help-FaP.html";
			CUriLocalConfig.URI_HELP_FaPMp4 = "help-FaP.mp4";
		}

		public static readonly string VIRTUAL_HOST_NAME;

		private string _URI_ROOT;

		private static readonly string URI_ROOT_LOCAL;

		private static readonly string URI_LOGIN;

		private static readonly string URI_Upload_Status;

		private static readonly string URI_MAIN;

		private static readonly string URI_HELP;

		private static readonly string URI_HELP_TY;

		private static readonly string URI_HELP_FaP;

		private static readonly string URI_HELP_FaPMp4;
	}
}
