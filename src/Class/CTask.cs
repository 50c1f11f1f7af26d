/*
 * Runs queued HTTP requests on a background loop, with separate concurrency limits for long and
 * short requests, and hands progress and results back through caller callbacks. Add puts a request
 * in the long or short queue. A BackgroundWorker started in the constructor polls those queues, a
 * cancel-ID queue and a progress queue, starts tasks through CHttp.RequestAsync, and watches them
 * until they finish. Progress and results go out through ReportProgress with the codes 90 and 165,
 * so the callbacks run in Worker_Main_ProgressChanged. Failures are gathered into a text report
 * that is mailed through CMailSender in batches, and once more when the loop stops.
 */
using My;
using My.General;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CloudBiddingFileTool.Class
{
	internal class CTask : IDisposable
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CTask(CHttp http, CLog log, CMailConfig mailConfig)
		{
			this._requestTaskMaxCount = 8;
			this._http = http;
			this._log = log;
			this._mailConfig = mailConfig;
			// The limit is half the CPU count and at least 1: 6 CPUs give 3, and 1 CPU gives 0,
			// which becomes 1.
			this._requestTaskMaxCount = CPublic.GetComputerCPUCount() / 2;
			if (this._requestTaskMaxCount <= 0)
			{
				this._requestTaskMaxCount = 1;
			}
			this._worker_main = new BackgroundWorker
			{
				WorkerReportsProgress = true,
				WorkerSupportsCancellation = true
			};
			this._worker_main.DoWork += this.Worker_Main_DoWork;
			this._worker_main.ProgressChanged += this.Worker_Main_ProgressChanged;
			this._messageRequestsShort = new Queue<CRequest>();
			this._messageRequestsLong = new Queue<CRequest>();
			this._cancelTaskQueue = new Queue<int>();
			// The worker starts here, so requests passed to Add are picked up as soon as
			// construction returns.
			this._worker_main.RunWorkerAsync();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposedValue)
			{
				if (disposing)
				{
					// Windows messages are pumped while waiting, so progress events the worker
					// posts can still be handled until it stops.
					if (this._worker_main.IsBusy)
					{
						this._worker_main.CancelAsync();
						do
						{
							Application.DoEvents();
						}
						while (this._worker_main.IsBusy);
					}
					this._worker_main.Dispose();
					this._worker_main = null;
					if (this._http != null)
					{
						this._http.Dispose();
						this._http = null;
					}
				}
				this.disposedValue = true;
			}
		}

		public int RequestTaskMaxCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._requestTaskMaxCount;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				if (value > 0)
				{
					// Values of 0 or below are ignored. The upper bound is half the CPU count but
					// never below 4: with 16 CPUs a value of 20 becomes 8, and with 4 CPUs a value
					// of 6 becomes 4.
					int maxCount = CPublic.GetComputerCPUCount() / 2;
					if (maxCount < 4)
					{
						maxCount = 4;
					}
					if (value > maxCount)
					{
						value = maxCount;
					}
					this._requestTaskMaxCount = value;
				}
			}
		}

		public CHttp Http
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._http;
			}
		}

		/// <summary>
		/// Returns the request's ID for use with CancelTaskAsync, or 0 for EMessageType.None; the
		/// cancel logic also reads 0 as "no cancel". Each request gets its own
		/// CancellationTokenSource, which the worker disposes when the task finishes. The queues
		/// are locked because Add and the worker loop run on different threads.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int Add(bool isLong, EMessageType messageType, object messageData, Action<int, EMessageType, int, object> progressChanged, Action<int, EMessageType, int, object> completed)
		{
			int result;
			if (messageType == EMessageType.None)
			{
				result = 0;
			}
			else
			{
				CRequest request = new CRequest
				{
					IsLong = isLong,
					MessageType = messageType,
					MessageData = messageData,
					ProgressChanged = progressChanged,
					Completed = completed,
					CancellationTokenSource = new CancellationTokenSource()
				};
				if (isLong)
				{
					Queue<CRequest> messageRequestsLong = this._messageRequestsLong;
					bool lockTaken = false;
					try
					{
						Monitor.Enter(messageRequestsLong, ref lockTaken);
						this._messageRequestsLong.Enqueue(request);
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(messageRequestsLong);
						}
					}
				}
				else
				{
					Queue<CRequest> messageRequestsShort = this._messageRequestsShort;
					bool lockTaken = false;
					try
					{
						Monitor.Enter(messageRequestsShort, ref lockTaken);
						this._messageRequestsShort.Enqueue(request);
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(messageRequestsShort);
						}
					}
				}
				result = request.ID;
			}
			return result;
		}

		/// <summary>
		/// Only records the ID. The worker takes one ID per loop pass and cancels the token of the
		/// matching running task. An ID whose request is still queued or already finished has no
		/// effect.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CancelTaskAsync(int requestID)
		{
			lock (this._cancelTaskQueue)
			{
				this._cancelTaskQueue.Enqueue(requestID);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Worker_Main_DoWork(object sender, DoWorkEventArgs e)
		{
			// AddProgressData is passed to RequestAsync as the progress callback, so tasks enqueue
			// progress from their own threads under the queue's lock, and this loop dequeues it.
			CTask.ProgressDataCollector progressCollector = new CTask.ProgressDataCollector();
			BackgroundWorker backgroundWorker = sender as BackgroundWorker;
			bool noWorker = backgroundWorker == null;
			if (noWorker)
			{
				return;
			}
			CMailSender mailSender = null;
			StringBuilder errorReport = null;
			Stopwatch stopwatch = null;
			bool usePrivateServer = false;
			// If any of these throws, the ones after it stay null. A null errorReport turns off
			// both report collection and mailing.
			try
			{
				mailSender = new CMailSender(this._mailConfig.SmtpHost, this._mailConfig.FromAddress, this._mailConfig.FromPassword, gPublic.gAppTitle, this._mailConfig.SmtpPort, this._mailConfig.SmtpEnabledSSL)
				{
					SendTimeout = 38
				};
				errorReport = new StringBuilder(10240);
				stopwatch = new Stopwatch();
			}
			catch
			{
			}
			progressCollector.taskProgressDataQueue = new Queue<CTaskData>();
			Action<CTaskData> progressCallback = new Action<CTaskData>(progressCollector.AddProgressData);
			List<Tuple<CRequest, Task<CTaskData>>> runningTasks = new List<Tuple<CRequest, Task<CTaskData>>>();
			int longTaskCount = 0;
			int shortTaskCount = 0;
			int cancelRequestID = 0;
			StringBuilder exceptionMessages = new StringBuilder();
			// Each pass delivers one progress item or, when there is none, sends a due report or
			// sleeps 10 ms. It then takes at most one cancel ID, sweeps the running tasks, and
			// starts at most one long and one short request.
			while (!backgroundWorker.CancellationPending)
			{
				bool hasProgress = progressCollector.taskProgressDataQueue.Count > 0;
				if (hasProgress)
				{
					CTaskData progressData;
					Queue<CTaskData> taskProgressDataQueue = progressCollector.taskProgressDataQueue;
					bool lockTaken = false;
					try
					{
						Monitor.Enter(taskProgressDataQueue, ref lockTaken);
						progressData = progressCollector.taskProgressDataQueue.Dequeue();
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(taskProgressDataQueue);
						}
					}
					bool hasProgressCallback = progressData.Request.ProgressChanged != null;
					if (hasProgressCallback)
					{
						// Code 90 marks a progress item for Worker_Main_ProgressChanged. Items
						// without a ProgressChanged callback are dequeued and dropped.
						backgroundWorker.ReportProgress(90, progressData);
					}
				}
				else
				{
					bool hasReport = errorReport != null && errorReport.Length > 0;
					// The report is mailed once it passes 819200 characters, or once 60 seconds
					// have passed with no new failure, because the stopwatch restarts at each
					// failure. A burst of errors therefore goes out as one mail.
					bool reportDue = hasReport && (errorReport.Length > 819200 || stopwatch.ElapsedMilliseconds > 60000L);
					if (reportDue)
					{
						mailSender.SendAsync(this._mailConfig.ToAddress, string.Format("星软云接标辅助工具异常日志 ({0} {1})", usePrivateServer ? "私有服务器" : "常规服务器", this._http.GongYShName), errorReport.ToString(), false, new string[0]);
						errorReport.Clear();
						// usePrivateServer records whether any failure in this batch made the URI
						// config move to the next path root. It picks the subject text and is
						// reset with each mail.
						usePrivateServer = false;
					}
					else
					{
						Thread.Sleep(10);
					}
				}
				bool hasCancelRequest = this._cancelTaskQueue.Count > 0;
				if (hasCancelRequest)
				{
					Queue<int> cancelTaskQueue = this._cancelTaskQueue;
					bool lockTaken = false;
					try
					{
						Monitor.Enter(cancelTaskQueue, ref lockTaken);
						cancelRequestID = this._cancelTaskQueue.Dequeue();
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(cancelTaskQueue);
						}
					}
				}
				else
				{
					cancelRequestID = 0;
				}
				// The list is walked backwards because finished entries are removed during the
				// walk. The walk goes on past a finished task, so a cancel ID reaches every entry.
				bool hasRunningTasks = runningTasks.Count > 0;
				if (hasRunningTasks)
				{
					for (int i = runningTasks.Count - 1; i >= 0; i--)
					{
						Tuple<CRequest, Task<CTaskData>> tuple = runningTasks[i];
						bool isCompleted = tuple.Item2.IsCompleted;
						if (isCompleted)
						{
							bool hasCompletedCallback = tuple.Item1.Completed != null;
							if (hasCompletedCallback)
							{
								CTaskData completedData = null;
								bool isFaulted = tuple.Item2.IsFaulted;
								if (isFaulted)
								{
									string errorText = "任务执行异常";
									bool hasException = tuple.Item2.Exception != null;
									if (hasException)
									{
										exceptionMessages.Clear();
										// Walks the exception and its InnerException chain. Each
										// level is offered to RequestUseNextPathRoot, and its
										// message is appended with no separator.
										for (Exception ex = tuple.Item2.Exception; ex != null; ex = ex.InnerException)
										{
											bool rootSwitched = this.Http.UriServerConfig.RequestUseNextPathRoot(ex);
											if (rootSwitched)
											{
												usePrivateServer = true;
											}
											exceptionMessages.Append(ex.Message);
										}
										errorText = string.Format("{0}：{1}", errorText, exceptionMessages.ToString());
									}
									completedData = new CTaskData
									{
										Request = tuple.Item1,
										Status = CTaskData.STATUS_ERROR,
										Data = ((tuple.Item1.FileUploadProgressMessage == null) ? errorText : string.Format("{0}\r\n\r\n{1}", tuple.Item1.FileUploadProgressMessage, errorText))
									};
									bool collectsReport = errorReport != null;
									if (collectsReport)
									{
										stopwatch.Restart();
										// The supplier and version header is written only when a
										// batch starts. Each failure then adds the server time,
										// the message type and the error text.
										bool reportStarts = errorReport.Length == 0;
										if (reportStarts)
										{
											errorReport.Append("供应商：");
											errorReport.AppendLine(this._http.GongYShName);
											errorReport.Append("供应商ID：");
											errorReport.AppendLine(this._http.GongYShID);
											errorReport.Append("公网IP：");
											errorReport.AppendLine(this._http.GongYShIPGlobal);
											errorReport.Append("局域网IP：");
											errorReport.AppendLine(this._http.GongYShIP);
											errorReport.AppendLine();
											errorReport.Append("程序版本：");
											errorReport.AppendLine(gPublic.gAppVersion);
										}
										errorReport.AppendLine();
										errorReport.AppendLine(this._http.GetServerDateTime().ToString("yyyy:MM:dd HH:mm:ss.fff"));
										errorReport.AppendLine(tuple.Item1.MessageType.ToString());
										errorReport.AppendLine(errorText);
									}
								}
								else
								{
									bool isCanceled = tuple.Item2.IsCanceled;
									if (isCanceled)
									{
										completedData = new CTaskData
										{
											Request = tuple.Item1,
											Status = CTaskData.STATUS_ERROR,
											Data = "任务已取消"
										};
									}
									else
									{
										// A task that ran to completion is reported with its own
										// CTaskData, unchanged.
										completedData = tuple.Item2.Result;
									}
								}
								// Code 165 marks completion. It is reported only when a Completed
								// callback exists, but the cleanup below runs either way.
								backgroundWorker.ReportProgress(165, completedData);
							}
							// Disposal and the count decrement run for every finished task, which
							// frees a slot so the start checks below can begin the next queued
							// request.
							tuple.Item2.Dispose();
							bool hasTokenSource = tuple.Item1.CancellationTokenSource != null;
							if (hasTokenSource)
							{
								tuple.Item1.CancellationTokenSource.Dispose();
							}
							bool isLong = tuple.Item1.IsLong;
							if (isLong)
							{
								longTaskCount--;
							}
							else
							{
								shortTaskCount--;
							}
							runningTasks.RemoveAt(i);
							continue;
						}
						// Cancelling only signals the token. The task stays in the list until it
						// finishes, and is then reported like any other.
						bool notToCancel = cancelRequestID == 0 || tuple.Item1.ID != cancelRequestID || tuple.Item1.CancellationTokenSource == null;
						if (!notToCancel)
						{
							tuple.Item1.CancellationTokenSource.Cancel();
						}
					}
				}
				// Long and short requests are limited separately, each to RequestTaskMaxCount: a
				// limit of 3 allows 3 long and 3 short requests at once. When RequestAsync returns
				// null, the dequeued request is neither counted nor tracked.
				bool canStartLong = this._messageRequestsLong.Count > 0 && longTaskCount < this.RequestTaskMaxCount;
				if (canStartLong)
				{
					CRequest longRequest = null;
					Queue<CRequest> messageRequestsLong = this._messageRequestsLong;
					bool lockTaken = false;
					try
					{
						Monitor.Enter(messageRequestsLong, ref lockTaken);
						longRequest = this._messageRequestsLong.Dequeue();
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(messageRequestsLong);
						}
					}
					Task<CTaskData> longTask = this._http.RequestAsync(longRequest, progressCallback);
					bool longStarted = longTask != null;
					if (longStarted)
					{
						longTaskCount++;
						// New tasks go to the front, and the sweep runs from the end, so the
						// oldest tasks are checked first.
						runningTasks.Insert(0, new Tuple<CRequest, Task<CTaskData>>(longRequest, longTask));
					}
				}
				bool canStartShort = this._messageRequestsShort.Count > 0 && shortTaskCount < this.RequestTaskMaxCount;
				if (canStartShort)
				{
					CRequest shortRequest = null;
					Queue<CRequest> messageRequestsShort = this._messageRequestsShort;
					bool lockTaken = false;
					try
					{
						Monitor.Enter(messageRequestsShort, ref lockTaken);
						shortRequest = this._messageRequestsShort.Dequeue();
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(messageRequestsShort);
						}
					}
					Task<CTaskData> shortTask = this._http.RequestAsync(shortRequest, progressCallback);
					bool shortStarted = shortTask != null;
					if (shortStarted)
					{
						shortTaskCount++;
						runningTasks.Insert(0, new Tuple<CRequest, Task<CTaskData>>(shortRequest, shortTask));
					}
				}
			}
			// After cancellation, only tasks already in a final state are disposed; tasks still
			// running are left as they are.
			bool hasTasksLeft = runningTasks.Count > 0;
			if (hasTasksLeft)
			{
				for (int j = runningTasks.Count - 1; j >= 0; j--)
				{
					Task<CTaskData> task = runningTasks[j].Item2;
					switch (task.Status)
					{
					case TaskStatus.RanToCompletion:
					case TaskStatus.Canceled:
					case TaskStatus.Faulted:
						task.Dispose();
						break;
					}
				}
			}
			bool hasReportLeft = errorReport != null && errorReport.Length > 0;
			if (hasReportLeft)
			{
				// Whatever report is left is sent synchronously before the mail sender is
				// disposed.
				mailSender.Send(this._mailConfig.ToAddress, string.Format("星软云接标辅助工具异常日志 ({0} {1})", usePrivateServer ? "私有服务器" : "常规服务器", this._http.GongYShName), errorReport.ToString(), false, new string[0]);
				errorReport.Clear();
			}
			mailSender?.Dispose();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Worker_Main_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Runs wherever BackgroundWorker raises ProgressChanged. An exception thrown by a
			// caller's callback is logged and does not reach the worker. Percentages other than 90
			// and 165 are ignored.
			CTaskData taskData = e.UserState as CTaskData;
			if (taskData != null)
			{
				try
				{
					if (e.ProgressPercentage != 90)
					{
						if (e.ProgressPercentage == 165)
						{
							taskData.Request.Completed(taskData.Request.ID, taskData.Request.MessageType, taskData.Status, taskData.Data);
						}
					}
					else
					{
						taskData.Request.ProgressChanged(taskData.Request.ID, taskData.Request.MessageType, taskData.Status, taskData.Data);
					}
				}
				catch (Exception ex)
				{
					this._log.WriteLog(ELogType.Error, string.Format("{0}错误：{1}", (e.ProgressPercentage == 90) ? "数据变化" : "任务执行", ex.Message), "");
				}
			}
		}

		private CHttp _http;

		private CLog _log;

		private CMailConfig _mailConfig;

		private BackgroundWorker _worker_main;

		private Queue<CRequest> _messageRequestsShort;

		private Queue<CRequest> _messageRequestsLong;

		private Queue<int> _cancelTaskQueue;

		private int _requestTaskMaxCount;

		private bool disposedValue;

		/// <summary>
		/// Holds the progress queue shared between task callbacks, which write to it, and the
		/// worker loop, which reads it. The worker assigns the queue before any task can call
		/// AddProgressData.
		/// </summary>
		private sealed class ProgressDataCollector
		{
			public Queue<CTaskData> taskProgressDataQueue;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ProgressDataCollector()
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void AddProgressData(CTaskData taskData)
			{
				lock (this.taskProgressDataQueue)
				{
					this.taskProgressDataQueue.Enqueue(taskData);
				}
			}
		}
	}
}
