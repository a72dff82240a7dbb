/*
 * Routes log messages at five severity levels to two sinks: an in-memory list of LogEntry records,
 * and a text file in external storage. The list is filled only while recording is on and is
 * filtered by LogLevel. The file is filtered by a level that is read from the app settings on
 * every call. The short-named level methods prefix each message with a level letter, and WriteLine
 * reads that letter back to tag the entry. File access goes through a fresh IFile from the
 * DependencyService, and DeleteLog and GetLog use the same folder and file name as the writer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Storage;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util
{
	public static class EvletroLogger
	{
		/// <summary>
		/// Serializes WriteToFile so that appends from different threads do not overlap; DeleteLog
		/// and GetLog do not take this lock.
		/// </summary>
		private static object _lockObject = new object();
		
		public static readonly string logFileFolder = "log";
		public static readonly string logFileName = "log.txt";
		
		/// <summary>
		/// Filter for the in-memory list: a message passes when this value is at least its level,
		/// so the default VERBOSE (5) lets all five levels through.
		/// </summary>
		public static EvletroLogLevel LogLevel { get; set; } = EvletroLogLevel.LOG_LEVEL_VERBOSE;
		
		private static bool _isRecording = false;

		public static bool IsRecording
		{
			get => _isRecording;
			// Any assignment, even of the same value, replaces LogEntries with a new empty list
			// and drops what was recorded before.
			set
			{
				_isRecording = value;
				LogEntries = new List<LogEntry>();
			}
		}

		/// <summary>
		/// Null until IsRecording is first assigned; WriteLine adds to it only while recording is
		/// on, and recording can only be turned on through that setter.
		/// </summary>
		public static List<LogEntry> LogEntries { get; private set; }

		public static EvletroLogLevel LogLevelFile
		{
			get
			{
				try
				{
					// Read from the profile on every access and stored as the enum's integer in
					// text form; a missing setting means NONE, so nothing goes to the file.
					var strValue = (string)ProfileManager.Instance.GetAppSetting("LogLevelFile", null);

					return strValue != null ? (EvletroLogLevel)int.Parse(strValue) : EvletroLogLevel.LOG_LEVEL_NONE;
				}
				catch (ArgumentNullException)
				{
					return EvletroLogLevel.LOG_LEVEL_NONE;
				}
			}
			set
			{
				// Turning file logging off (NONE is 0) also removes the existing log file before
				// the setting is saved.
				if (value == 0)
				{
					DeleteLog();
				}

				ProfileManager.Instance.AddAppSetting("LogLevelFile", Convert.ToString((int)value));
			}
		}
		public static void e(string message)
		{
			e(message, null);
		}
		public static void e(Exception ex)
		{
			e(null, ex);
		}
		
		/// <summary>
		/// Each level method checks both sinks separately. For example, with LogLevel INFO (3) and
		/// LogLevelFile ERROR (1), a warning reaches the list but not the file. A null message
		/// still yields the prefix "E ", which WriteLine needs as its first character.
		/// </summary>
		public static void e(string message, Exception e)
		{
			if (LogLevel >= EvletroLogLevel.LOG_LEVEL_ERROR)
			{
				WriteLine("E " + message, e);				
			}
			if (LogLevelFile >= EvletroLogLevel.LOG_LEVEL_ERROR)
			{
				WriteToFile("E " + message, e);				
			}
		}

		public static void w(string message)
		{
			w(message, null);
		}
		public static void w(Exception e)
		{
			w(null, e);
		}
		public static void w(string message, Exception e)
		{
			if (LogLevel >= EvletroLogLevel.LOG_LEVEL_WARNING)
			{
				WriteLine("W " + message, e);				
			}
			if (LogLevelFile >= EvletroLogLevel.LOG_LEVEL_WARNING)
			{
				WriteToFile("W " + message, e);				
			}
		}

		public static void i(string message)
		{
			i(message, null);
		}

		private static void i(string message, Exception e)
		{
			if (LogLevel >= EvletroLogLevel.LOG_LEVEL_INFO)
			{
				WriteLine("I " + message, e);				
			}
			if (LogLevelFile >= EvletroLogLevel.LOG_LEVEL_INFO)
			{
				WriteToFile("I " + message, e);				
			}
		}

		public static void d(string message)
		{
			d(message, null);
		}

		private static void d(string message, Exception e)
		{
			if (LogLevel >= EvletroLogLevel.LOG_LEVEL_DEBUG)
			{
				WriteLine("D " + message, e);				
			}
			if (LogLevelFile >= EvletroLogLevel.LOG_LEVEL_DEBUG)
			{
				WriteToFile("D " + message, e);				
			}
		}
		
		public static void v(string message)
		{
			v(message, null);
		}

		public static void v(string message, Exception e)
		{
			if (LogLevel >= EvletroLogLevel.LOG_LEVEL_VERBOSE)
			{
				WriteLine("V " + message, e);				
			}
			if (LogLevelFile >= EvletroLogLevel.LOG_LEVEL_VERBOSE)
			{
				WriteToFile("V " + message, e);				
			}
		}
		
		/// <summary>
		/// Skips both level filters for the list. The file write depends only on the boolean
		/// LogLevelAM setting, and a failed lookup just leaves the file untouched.
		/// </summary>
		public static void aml(string message, Exception e = null)
		{
			WriteLine("AM Log: " + message, e);
			
			try
			{
				if (ProfileManager.Instance.GetBoolAppSettings("LogLevelAM", false))
				{
					WriteToFile("AM Log: " + message, e);
				}
			}
			catch (ArgumentNullException)
			{
				//wrong key does not matter much
			}
		}

		private static void WriteLine(string message)
		{
			WriteLine(message, null);
		}
			
		private static void WriteLine(string message, Exception ex)
		{
			// The message entry and the exception entry share this millisecond stamp.
			var timestapm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
			var level = EvletroLogLevel.LOG_LEVEL_ERROR;

			// The level is taken from the prefix letter; any other letter, including 'E' and the
			// 'A' of "AM Log:", stays ERROR.
			if (message[0] == 'W')
				level = EvletroLogLevel.LOG_LEVEL_WARNING;
			else if (message[0] == 'I')
				level = EvletroLogLevel.LOG_LEVEL_INFO;
			else if (message[0] == 'D')
				level = EvletroLogLevel.LOG_LEVEL_DEBUG;
			else if (message[0] == 'V')
				level = EvletroLogLevel.LOG_LEVEL_VERBOSE;

			if (message != null && IsRecording)
			{
				LogEntries.Add(new LogEntry { msg = message, lvl = level, time = timestapm });
			}

			// An exception becomes a separate entry holding its full ToString text, with the same
			// level and time as the message.
			if (ex != null && IsRecording)
			{
				LogEntries.Add(new LogEntry { msg = ex.ToString(), lvl = level, time = timestapm });
			}
		}
		
		private static void WriteLine(Exception ex)
		{
			WriteLine(null, ex);
		}

		private static void WriteToFile(string message, Exception ex)
		{
			// The message, the exception message and the stack trace become three file lines, each
			// with its own stamp. The lock is taken per line, so lines from other threads can fall
			// between them.
			WriteToFile(message);
			if (ex != null)
			{
				WriteToFile(ex.Message);
				WriteToFile(ex.StackTrace);
			}
		}

		private static void WriteToFile(string line)
		{
			lock (_lockObject)
			{
				try
				{
					var timestapm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
					string logString = timestapm + " " + line;
	
					var file = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance);
					file.FileStorageType = FileStorageType.External;
					
					// The folder and file are created whenever the file is absent, for example
					// after DeleteLog.
					if (!file.FileExists(logFileFolder, logFileName))
					{
						file.CreateFolders(logFileFolder);
						file.CreateFile(logFileFolder, logFileName, false);
					}
	
					// Each call adds exactly one line ending in '\n'.
					file.AppendToTextFile(logFileFolder, logFileName, logString + "\n");
				}
				catch
				{
					//das logging darf auf keinen fall eine exception schmeissen. 
					//wir wollen was loggen, das darf auf keinen fall zum abbruch fuehren.
				}
			}
		}
		
		public static void DeleteLog()
		{
			var file = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance);
			file.FileStorageType = FileStorageType.External;
			
			if (file.FileExists(logFileFolder, logFileName))
			{
				file.DeleteFile(logFileFolder, logFileName);
			}
		}

		public static string GetLog()
		{
			var file = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance);
			file.FileStorageType = FileStorageType.External;
			
			// An absent file reads as an empty string rather than null.
			if (file.FileExists(logFileFolder, logFileName))
			{
				return file.ReadTextFromFile(logFileFolder, logFileName);
			}
			
			return "";
		}

		/// <summary>
		/// Values rise with verbosity, and the &gt;= checks in the level methods rely on this
		/// order.
		/// </summary>
		public enum EvletroLogLevel
		{
			LOG_LEVEL_NONE = 0,
			LOG_LEVEL_ERROR = 1,
			LOG_LEVEL_WARNING = 2,
			LOG_LEVEL_INFO = 3,
			LOG_LEVEL_DEBUG = 4,
			LOG_LEVEL_VERBOSE = 5
		}

		public struct LogEntry
		{
			public string msg;
			public EvletroLogLevel lvl;
			public string time;

			public override string ToString()
			{
				// Renders the entry as a JSON object with the keys text, lvl and time. Only the
				// message is escaped, lvl is the enum's integer value, and time is inserted as is.
				return "{\n\t\"text\": \"" + HttpUtility.JavaScriptStringEncode(msg) + "\",\n\t\"lvl\": " + ((int)this.lvl).ToString() + ",\n\t\"time\": \"" + this.time + "\"\n}";
			}
		}
	}
}
