using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Threading;

using Alnotor.Infrastructure;
using Alnotor.MobileSMARTS.Desktop.Support;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Input;
using Alnotor.Requirements.GUI;
using System.Windows;

using MultiLang;

namespace Alnotor.Warehouse.SupportHelpers
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class QServerHelper
	{
		/// <summary>
		/// Every request URL is built by appending the upload id and a suffix to this base, so it
		/// must keep its trailing slash.
		/// </summary>
		private const string ServerUrl = "https://logs.support-portal.example/api/Support/Upload/";
		/// <summary>
		/// Files larger than this go up in parts of exactly this size with one shorter tail part;
		/// smaller files go as a single part keyed "one".
		/// </summary>
		private const int MAX_UPLOAD_SIZE = 5 * 1024 * 1024;//максимальный размер одной заливаемой части файла

		// ReSharper disable InconsistentNaming
		private static ManualResetEvent uploadComplete;
		private static Exception uploadError;//ошибка отправки последней части
		// ReSharper restore InconsistentNaming

		private static string currentUploadingFile = string.Empty;//имя заливаемого файла
		private static long currentUploadingFileTotalLength = 0;//длина текущего заливаемого файла
		private static long currentUploadingFilePartLength = 0;//длина текущей заливаемой части текущего файла
		private static long currentUploadingFileBytesSent = 0;//сколько байт текущего файла уже отправлено

		/// <summary>
		/// Set from outside and read by every loop; it is reset only at the end of
		/// SendFilesToQServer, so one request stops the whole batch.
		/// </summary>
		static bool breaked = false;
		public static void BreakUpload()
		{
			breaked = true;
		}

		private static void CancelUploadFilesToQServer(WebClient client, string uploadId)
		{
			try
			{
				client.UploadData(string.Format("{1}{0}/Cancel", uploadId, ServerUrl), "POST",
					new byte[0]);
			}
			catch (Exception x)
			{
				Log.Write(TR.Translate("AV43NQ-282", "Error while sending files to quality server"), x, Log.LogType.Error);
			}
		}
		private static void CommitUploadFilesToQServer(WebClient client, string uploadId)
		{
			try
			{
				client.UploadData(string.Format("{1}{0}/Commit", uploadId, ServerUrl), "POST",
						new byte[0]);
			}
			catch (Exception x)
			{
				Log.Write(TR.Translate("AV43NQ-282", "Error while sending files to quality server"), x, Log.LogType.Error);
				throw;
			}
		}


		/// <summary>
		/// The server hands out the upload id as the UTF-8 body of a GET on the base URL; an empty
		/// result means no upload is started.
		/// </summary>
		private static string GetIdUploadFilesToQServer(WebClient client)
		{
			try
			{
				var r = client.DownloadData(ServerUrl);
				if (r != null)
				{
					return Encoding.UTF8.GetString(r);
				}
			}
			catch (Exception x)
			{
				Log.Write(TR.Translate("AV43NQ-282", "Error while sending files to quality server"), x, Log.LogType.Error);
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the upload id after a commit, or an empty string when the upload was cancelled,
		/// interrupted or failed.
		/// </summary>
		public static string SendFilesToQServer(IEnumerable<string> fileNames)
		{
			bool failed = false;
			string id = string.Empty;
			WebClient client = null;
			try
			{
				client = new WebClient();

				if (!breaked)
				{
					id = GetIdUploadFilesToQServer(client);
					if (!string.IsNullOrEmpty(id) && !breaked)
					{
						UploadFileStarted?.Invoke(null, EventArgs.Empty);
						try
						{
							if (!breaked)
							{
								client.UploadProgressChanged += Client_UploadProgressChanged;
								client.UploadDataCompleted += Client_UploadDataCompleted;
								foreach (var fileName in fileNames)
								{
									if (breaked)
										break;
									SendFileToQServer(client, id, fileName);
								}
							}
						}
						finally
						{
							client.UploadProgressChanged -= Client_UploadProgressChanged;
							client.UploadDataCompleted -= Client_UploadDataCompleted;
						}
					}
				}
			}
			catch (Exception x)
			{
				Log.Write(TR.Translate("AV43NQ-282", "Error while sending files to quality server"), x, Log.LogType.Error);
				failed = true;
			}
			finally
			{
				// Only a non-empty id reaches the server again: a failed id request leaves it
				// empty, so nothing is committed or cancelled.
				if (!string.IsNullOrEmpty(id))
				{
					try
					{
						// A failed or interrupted upload is cancelled and gives an empty id;
						// otherwise the upload is committed.
						if (failed || breaked)
						{
							CancelUploadFilesToQServer(client, id);
							id = string.Empty;
						}
						else
							CommitUploadFilesToQServer(client, id);
					}
					catch (Exception x)
					{
						Log.Write(TR.Translate("AV43RQ-283", "Error while commiting/canceling upload files to quality server"), x, Log.LogType.Error);
						id = string.Empty;
					}
				}
				if (client != null)
				{
					client.Dispose();
					client = null;
				}
			}

			if (breaked)
				UploadFileBreaked?.Invoke(string.Empty, EventArgs.Empty);
			// Cleared here so that the next call starts uninterrupted, even if the interrupt came
			// in after the last file.
			breaked = false;
			return id;
		}

		private static int oldProgress = -1;
		private static void SendFileToQServer(WebClient client, string uploadId, string fileName)
		{
			oldProgress = -1;

			currentUploadingFile = string.Empty;//имя заливаемого файла
			currentUploadingFileTotalLength = 0;//длина текущего заливаемого файла
			currentUploadingFilePartLength = 0;//длина текущей заливаемой части текущего файла
			currentUploadingFileBytesSent = 0;//сколько байт текущего файла уже отправлено
			try
			{
				FileInfo fi = new FileInfo(fileName);
				if (fi.Exists)
				{
					long size = fi.Length;
					Dictionary<string, long> parts = new Dictionary<string, long>();
					long start = 0;

					if (size > MAX_UPLOAD_SIZE)
					{
						// The loop stops before start == size, so a size that is an exact multiple
						// of the part size gets no zero-length part; for 10 MB that means offsets 0
						// and 5 MB.
						while (start < size)
						{
							// Each part gets a fresh random key; Dictionary enumeration here
							// follows insertion order because nothing is removed, so parts go out
							// in offset order.
							parts.Add(Guid.NewGuid().ToString(), start);
							start += MAX_UPLOAD_SIZE;
						}
					}
					else
						parts.Add("one", 0);

					if (!breaked)
					{
						using (FileStream fs = fi.OpenRead())
						{
							currentUploadingFile = fi.Name;
							currentUploadingFileTotalLength = size;
							currentUploadingFileBytesSent = 0;
							currentUploadingFilePartLength = 0;

							byte[] data = new byte[size >= MAX_UPLOAD_SIZE ? MAX_UPLOAD_SIZE : size];

							foreach (var part in parts)
							{
								if (breaked)
									break;
								// Adds the length of the previous part, so the progress for part n
								// starts from the bytes already sent by the parts before it.
								currentUploadingFileBytesSent += currentUploadingFilePartLength;//длина уже заливаемого. Устанавливается в этой переменной из предыдущей итерации
								string url = string.Format("{2}{0}/Parts/{1}?fileName={3}", uploadId, part.Key, ServerUrl, Uri.EscapeDataString(fi.Name));
								fs.Seek(part.Value, SeekOrigin.Begin);
								// For example, a 12 MB file gives parts of 5, 5 and 2 MB; the tail
								// length is size minus the offset.
								currentUploadingFilePartLength = part.Key == "one" ? size : size - part.Value >= MAX_UPLOAD_SIZE ? MAX_UPLOAD_SIZE : size - part.Value;
								if (data.Length != currentUploadingFilePartLength)
									Array.Resize(ref data, (int)currentUploadingFilePartLength);
								Array.Clear(data, 0, data.Length);
								fs.Read(data, 0, (int)currentUploadingFilePartLength);
								{
									if (uploadComplete == null)
										uploadComplete = new ManualResetEvent(false);
									// Each part waits for UploadDataCompleted before the next
									// Seek, which keeps the parts strictly sequential on the one
									// WebClient.
									uploadComplete.Reset();
									uploadError = null;
									// An interrupt that skips the send skips the wait too, since
									// only a started send sets the event.
									if (!breaked)
									{
										client.UploadDataAsync(new Uri(url), data);
										uploadComplete.WaitOne();
									}
									// A part that failed fails the file, and with it the upload.
									if (uploadError != null)
										throw uploadError;
								}
							}
						}

						if (!breaked)
							UploadFileComplete?.Invoke(currentUploadingFile, EventArgs.Empty);//сообщаем о том, что завершилась заливка файла
					}
				}
			}
			catch (Exception x)
			{
				if (uploadComplete != null)
					uploadComplete.Set();
				if (!breaked)
				{
					Log.Write(TR.Translate("AV43NQ-282", "Error while sending files to quality server"), x, Log.LogType.Error);
					UploadFileError?.Invoke(x, EventArgs.Empty);
					throw;
				}
			}
			finally
			{
				if (uploadComplete != null)
				{
					// The event is closed and nulled after each file; the next part lazily creates
					// a new one.
					uploadComplete.Close();
					uploadComplete = null;
				}
			}
			if (breaked)
				UploadFileBreaked?.Invoke(currentUploadingFile, EventArgs.Empty);//сообщаем о том, что прервалась заливка файла
		}

		
		public static event EventHandler UploadFileStarted;//возникает при инициализации заливки файлов

		/// <summary>
		/// Класс аргументов события, когда что-то заливается
		/// </summary>
		public class UploadProgressChangedEventArgs1
		{
			public UploadProgressChangedEventArgs1(long bytesSent, long bytesTotal)
			{
				BytesSent = bytesSent;
				TotalBytesToSend = bytesTotal;
				// bytesTotal of zero would throw a DivideByZeroException; callers pass the length
				// of the current file.
				ProgressPercentage = (int)((bytesSent * 100) / bytesTotal);
			}

			public long BytesSent { get; }

			public long TotalBytesToSend { get; }

			public int ProgressPercentage { get; }
		}
		/// <summary>
		/// Делегат обработчика события, когда что-то заливается
		/// </summary>
		public delegate void UploadProgressChangedEventHandler1(object sender, UploadProgressChangedEventArgs1 e);
		/// <summary>
		/// Событие, когда что-то заливается
		/// </summary>
		public static event UploadProgressChangedEventHandler1 UploadingFileProgress;

		public static event EventHandler UploadFileComplete;//возникает при завершении заливки файла

		public static event EventHandler UploadFileBreaked;//возникает при прерывании процесса передачи

		public static event EventHandler UploadFileError;//возникает при ошибке передачи

		#region WebClient events
		private static void Client_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
		{
			uploadError = e.Error;
			if (uploadComplete != null)
				uploadComplete.Set();
		}

		private static void Client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
		{
			// Progress is forwarded only while the reported count is below the current part
			// length, which filters out bogus large counts after a small file is sent.
			if (e.BytesSent < currentUploadingFilePartLength)//непонятно, почему, но после отправки весь файл, размер которого меньше MAX_UPLOAD_SIZE, иногда наблюдается сообщение об отправке какого-то адского количества байтов, абсолютно бред. Этот if против этого бреда.
			{
				UploadProgressChangedEventArgs1 args = new UploadProgressChangedEventArgs1(currentUploadingFileBytesSent + e.BytesSent, currentUploadingFileTotalLength);
				// Raises the event only when the whole-percent value changes, so at most about 101
				// events go out per file.
				if (args.ProgressPercentage != oldProgress)//без этого устраивает флуд событиями, прибивающий проц с головой
				{
					UploadingFileProgress?.Invoke(currentUploadingFile, args);
					oldProgress = args.ProgressPercentage;
				}
			}
		}
		#endregion WebClient events
	}

}
