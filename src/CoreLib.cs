using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;

namespace CoreLib
{
	/// <summary>
	/// Information on a mod for the game
	/// </summary>
	public class ModEntry
	{
		private string	m_fullName;
		private string	m_displayName;
		private string	m_version;
		private string	m_author;
		private string	m_distributionSource;
		private string	m_path;
		private string	m_configFile;
		private string	m_language;
		private string	m_gameExecutable;

		public ModEntry(string fullName, string displayName, string version, string author, string distributionSource, string path, string configFile, string language, string gameExecutable)
		{ 
			m_fullName = fullName;
			m_displayName = displayName;
			m_version = version;
			m_author = author;
			m_distributionSource = distributionSource;
			m_path = path;
			m_configFile = configFile;
			m_language = language;
			m_gameExecutable = gameExecutable;		
		}

		public string DisplayName
		{
			get { return m_displayName; }
		}

		public string Path
		{
			get { return m_path; }
		}

		public string ConfigFile
		{
			get { return m_configFile; }
		}

		public string GameExecutable
		{
			get { return m_gameExecutable; }
		}
	}

	internal class Action
	{
		public Action()
		{
		}

		public virtual string Id()
		{
			return "ActionBase";
		}

		public virtual void Execute() 
		{
		}
	}

	internal class Action_LaunchExecutable : Action
	{
		Hashtable m_launchParams = new Hashtable();
		bool	m_isGameExe = false;

		public Action_LaunchExecutable(string arguments)
		{
			// Arguments arrive as "Key=Value" pairs separated by ';'; a piece without exactly one
			// '=' is dropped, so a value may not itself contain '=' or ';'.
			string[] argList = arguments.Split(';');
			foreach (string arg in argList) 
			{
				string argTrimmed = arg.Trim();
				string[] args = argTrimmed.Split('=');
				if (args.Length == 2)
				{
					// Hashtable.Add throws on a duplicate key, so the same key twice in one
					// argument string fails construction.
					m_launchParams.Add(args[0].Trim(), args[1].Trim());
				}
			}

			// WorkingDirectory always ends up present, so Execute can read it without a key check;
			// empty means the process inherits the launcher's current directory.
			if (!m_launchParams.ContainsKey("WorkingDirectory"))
			{
				m_launchParams["WorkingDirectory"] = "";
			}

			if (m_launchParams.ContainsKey("Arguments"))
			{
				string paramValue = (string)m_launchParams["Arguments"];
				// The token "launcherArgs" is replaced by every launcher argument, each with a
				// leading space; for args {"-a","-b"} the value "x launcherArgs" becomes "x  -a
				// -b".
				if (paramValue.IndexOf("launcherArgs") != -1 && ActionManager.Arguments != null)
				{
					string argString = "";
					foreach (string a in ActionManager.Arguments) 
					{
						argString += " " + a;
					}
					m_launchParams["Arguments"] = paramValue.Replace("launcherArgs", argString);
					// Re-read so the appLanguage replacement below works on the already expanded
					// string rather than the original.
					paramValue = (string)m_launchParams["Arguments"];
				}
				if (paramValue.IndexOf("appLanguage") != -1) 
				{
					// LanguageDb.Language is the language actually in use, which may be the
					// "english" fallback chosen in LanguageDb.Load.
					m_launchParams["Arguments"] = paramValue.Replace("appLanguage", LanguageDb.Language);
				}
			}

			if (m_launchParams.ContainsKey("Application"))
			{
				string paramValue = (string)m_launchParams["Application"];

				// Only these three symbolic names are accepted; any other Application value
				// removes the key, and Execute then launches nothing.
				switch (paramValue)
				{
					case "gameExe":
						m_launchParams["Application"] = "medieval2.exe";
						// The game is started from the launcher's own folder, overriding any
						// configured WorkingDirectory.
						m_launchParams["WorkingDirectory"] = System.Windows.Forms.Application.StartupPath;
						m_isGameExe = true;
						break;
					
					case "browser":
                        RegistryKey httpKey = Registry.ClassesRoot.OpenSubKey("HTTP\\shell\\open\\command");
                       
                        if (httpKey != null)
                        {
                            // The default value of the HTTP open command is usually a quoted exe
                            // path followed by arguments; everything after the last ".exe" is cut
                            // off and quotes are removed, e.g. "\"C:\\B\\b.exe\" -url %1" becomes
                            // C:\B\b.exe.
                            string sTemp = (string)httpKey.GetValue("");
                            // If the command holds no ".exe", iPos is -1 and Substring(0, 3) keeps
                            // just the first three characters.
                            int iPos = sTemp.LastIndexOf(".exe");
                            sTemp = sTemp.Substring(0, iPos + 4);
                            sTemp = sTemp.Replace("\"", "");
                            m_launchParams["Application"] = sTemp;
                            httpKey.Close();
                        }
                        else 
                        {
                            // No registered HTTP handler, so the fixed browser name is used.
                            m_launchParams["Application"] = "iexplore.exe";
                        }
						break;

					case "notepad":
                        m_launchParams["Application"] = "notepad.exe";
						break;

					default:
						m_launchParams.Remove("Application");
						break;
				}
			}

			// launchPath is substituted last, so it also applies to the empty default set above
			// but is skipped when gameExe replaced the directory.
			if (m_launchParams.ContainsKey("WorkingDirectory"))
			{
				string paramValue = (string)m_launchParams["WorkingDirectory"];
				if (paramValue.IndexOf("launchPath") != -1) 
				{
					m_launchParams["WorkingDirectory"] = paramValue.Replace("launchPath", System.Windows.Forms.Application.StartupPath);
				}
			}
		}

		public override void Execute()
		{
			// While mods are installed and the mod list is hidden, the first game launch only asks
			// the UI to show the list; the game starts on a later Execute once ModListVisible is
			// true.
			if (m_isGameExe && !ActionManager.ModListVisible && ActionManager.ModsPresent)
			{
				ActionManager.ModTrigger();
			}
			else if (m_launchParams.ContainsKey("Application"))
			{
				// actually launch the executable
				System.Diagnostics.Process p = new System.Diagnostics.Process();
				p.StartInfo.FileName = (string)m_launchParams["Application"];
				// Reads null when no Arguments key was configured; the ".exe" split below then
				// appends a trailing space.
				p.StartInfo.Arguments = (string)m_launchParams["Arguments"];
				p.StartInfo.WorkingDirectory = (string)m_launchParams["WorkingDirectory"];
				
				// sometimes we get bad dir\Exe or args\exe so this will fix that
				int extLoc = p.StartInfo.FileName.ToLower().LastIndexOf(".exe");
				if (extLoc != -1 ) 
				{
					p.StartInfo.Arguments = p.StartInfo.FileName.Substring(extLoc + 4) + " " + p.StartInfo.Arguments;
					p.StartInfo.FileName = p.StartInfo.FileName.Substring(0, extLoc + 4);
				}

				if (m_isGameExe && ActionManager.ModsPresent && ActionManager.ModListVisible && ActionManager.SelectedMod != null)
				{
					// A selected mod replaces the executable and appends --features.mod with the
					// quoted mod path to the arguments.
					p.StartInfo.FileName = ActionManager.SelectedMod.GameExecutable;
					p.StartInfo.Arguments = p.StartInfo.Arguments + " --features.mod=" + '"' + ActionManager.SelectedMod.Path + '"';

					// ConfigFile is read without a null check, so a mod entry needs at least an
					// empty string there.
					if (ActionManager.SelectedMod.ConfigFile.Length > 0) 
					{
						// The config file reference is placed first, ahead of all other arguments,
						// as "@path/config".
						p.StartInfo.Arguments = "@" + ActionManager.SelectedMod.Path + "/" + ActionManager.SelectedMod.ConfigFile + " " + p.StartInfo.Arguments;
					}
				}

				p.Start();

				// Post-launch steps only run after Start returned, so a failed start throws before
				// the launcher exits.
				if (m_launchParams.ContainsKey("PostLaunch"))
				{
					string paramValue = (string)m_launchParams["PostLaunch"];
					switch (paramValue)
					{
						case "exitLauncher":
							System.Windows.Forms.Application.Exit();
							break;
					}
				}
			}
		}

		public override string Id()
		{
			return "LaunchExecutable";
		}
	}

	/// <summary>
	/// Static registry of named launch actions plus the shared mod state the actions read at
	/// execute time; Init must run before RegisterControl or Trigger.
	/// </summary>
	public class ActionManager
	{
		public delegate void ModTriggerEvent();
		
		static Hashtable	m_controls;
		static string[]		m_arguments;
		static bool			m_modListVisible = false;
		static bool			m_modsPresent = false;
		static ModEntry		m_modEntry;
		static ModTriggerEvent m_modTrigger;

		public static string[] Arguments
		{
			get 
			{
				return m_arguments;
			}
		}

		/// <remarks>Initializes the control manager, performs memory allocation and basic setup.</remarks>
		public static void Init()
		{
			m_controls = new Hashtable();
		}

		/// <param name="args">Take passed in arguments and store them for any actions that need them later on.</param>
		public static void SetArguments(string[] args) 
		{
			m_arguments = args;
		}

		/// <summary>
		/// Triggers a known control to exexute it's code
		/// </summary>
		/// <param name="name">The name of the control to trigger</param>
		public static void Trigger(string name)
		{
			// Unknown names are ignored silently.
			if (m_controls.ContainsKey(name))
			{
				Action action = (Action)m_controls[name];
				action.Execute();
			}
		}

		/// <summary>
		/// Registeres a control with the ActionManager
		/// </summary>
		public static void RegisterControl(string name, string type, string arguments)
		{			
			// Only "launchExecutable" is understood; other types register nothing, and registering
			// a name twice throws from Hashtable.Add.
			switch (type)
			{
				case "launchExecutable":
					m_controls.Add(name, new Action_LaunchExecutable(arguments));
					break;
			}
		}

		public static bool ModListVisible
		{
			get { return m_modListVisible; }
			set { m_modListVisible = value; }
		}

		public static bool ModsPresent
		{
			get { return m_modsPresent; }
			set { m_modsPresent = value; }
		}

		public static ModEntry SelectedMod
		{
			get { return m_modEntry; }
			set { m_modEntry = value; }
		}

		public static ModTriggerEvent ModTrigger
		{
			get { return m_modTrigger; }
			set { m_modTrigger = value; }
		}
	}

	/// <summary>
	/// Miscellaneous tools for working with files.
	/// </summary>
	public class FileUtils
	{
		/// <summary>
		/// List all files in a given directory.
		/// </summary>
		/// <param name="path">The directory to search.</param>
		/// <param name="pattern">A search string within the directory.</param>
		/// <remarks>Performs a recursive search, and supports multiple file type searches within the directory.</remarks>
		/// <returns>ArrayList containing all files found.</returns>
		public static ArrayList ListFiles(string path, string pattern)
		{
			ArrayList fileList = new ArrayList();
			ListFiles(ref fileList, path, pattern);
			return fileList;
		}

		/// <summary>
		/// Utility function
		/// </summary>
		static void ListFiles(ref ArrayList fileList, string path, string pattern)
		{
			// Only the top folder's own files are matched here; subfolders are visited afterwards,
			// so a folder's files come before those of its subfolders.
			string[] files = Directory.GetFiles(path, pattern);
			string[] subDirs = Directory.GetDirectories(path);
			foreach (string file in files)
			{
				fileList.Add(file);
			}
			foreach (string dir in subDirs)
			{
				ListFiles(ref fileList, dir, pattern);
			}
		}

		/// <summary>
		/// Formats a path string to be Windows safe by making all directory separators backslashes.
		/// </summary>
		/// <param name="path">The pth to be formatted.</param>
		public static string FormatPath(string path)
		{
			return path.Replace("/", @"\");
		}

		/// <summary>
		/// Determines if a file matches a filter.
		/// </summary>
		/// <param name="filePath">The file path to compare.</param>
		/// <param name="filter">The filter path to use.</param>
		/// <remarks>Supports []: The location is optional, and ".ext" is optional, as well as a single * wildcard in the filename to mean all files.</remarks>
		public static bool FilterMatch(string filePath, string filter) 
		{
			// Splits the filter into folder, name and extension; "data\\*.txt" gives folder
			// "data", name "*", extension "txt".
			int nPos = filter.LastIndexOf(@"\");

			string filterPath	= nPos >= 0 ? filter.Substring(0, nPos) : "";
			string filterFile	= nPos >= 0 ? filter.Substring(nPos + 1) : filter;

			nPos	= filterFile.LastIndexOf(".");
			string filterExt	= nPos >= 0 ?  filterFile.Substring(nPos + 1) : "";
			filterFile	= nPos >= 0 ? filterFile.Substring(0, nPos) : filterFile;


			nPos			= filePath.LastIndexOf(@"\");
			
			string filePathFragment = nPos >= 0 ? filePath.Substring(0, nPos) : "";
			string fileFileFragment = nPos >= 0 ? filePath.Substring(nPos + 1) : filePath;

			// The folder must match exactly and case-sensitively; a filter without a folder
			// matches any folder.
			if (filterPath.Length > 0 && filterPath != filePathFragment)
			{	// the path is set but we are not at that path
				return false;
			}

			nPos	= fileFileFragment.LastIndexOf(".");
			string fileExt		= nPos >= 0 ? fileFileFragment.Substring(nPos + 1) : "";

			// An empty or "*" extension in the filter accepts any extension, including none.
			if (filterExt.Length > 0 && filterExt != fileExt && filterExt != "*")
			{	// the extension is set but we don't have it
				return false;
			}

			fileFileFragment = nPos >= 0 ? fileFileFragment.Substring(0, nPos) : fileFileFragment;

			// The name part is either "*" or an exact, case-sensitive match; partial wildcards
			// such as "a*" only match the literal name.
			if (filterFile == fileFileFragment || filterFile == "*")
			{
				return true;
			}
			return false;
		}
	}

	/// <remarks>LanguageDb reads in a language file and provides means of loading localised strings</remarks>
	public class LanguageDb
	{
		static XmlDoc	m_languageFile;
		static Hashtable m_elementLookup;
		static string m_language;

		/// <summary>
		/// Loads a language database file containing localised strings
		/// </summary>
		/// <param name="languageDb">The Xml language database to use, for example "localisation.xml"</param>
		/// <param name="language">The language key to use, for example "en"</param>
		public static void Load(string languageDb, string language) 
		{
			m_languageFile = new XmlDoc(languageDb);
			m_language = language;

			m_elementLookup = new Hashtable();

			// Handle language errors and fallback to english if the language is messed up
			if (!SetupElementLookup())
			{
				m_language = "english";
				if (!SetupElementLookup()) 
				{
					System.Windows.Forms.Application.Exit();
				}
			}
		}

		/// <summary>
		/// Not used
		/// </summary>
		static void LogLookup(string elementId, string elementValue) 
		{
			StreamWriter logFile = File.AppendText("localisation.log.txt"); 
			logFile.WriteLine("Look up of element [{0}] with language [{1}] retrieved [{2}]", elementId, m_language, elementValue);
			logFile.Close();
		}

		/// <summary>
		/// Utility method
		/// </summary>
		static bool SetupElementLookup() 
		{
			int nLocatLanguageNode = m_languageFile.NodeCount("localisation/language");

			for (int n = 0; n < nLocatLanguageNode; ++n) 
			{
				XmlNode languageNode =  m_languageFile.GetNode("localisation/language", n);
				// Only the first language node whose name attribute equals the current language is
				// used; nodes without a name compare as "-".
				if (languageNode.Attribute("name", "-").ToString() == m_language) 
				{
					int nLanguageNodeCount = languageNode.ChildCount();
					// ChildCount counts every child but GetChild only counts "element" children,
					// so a non-element child yields an empty node, which the empty-id check skips.
					for (int nNode = 0; nNode < nLanguageNodeCount; ++nNode) 
					{
						XmlNode langChildNode = (XmlNode)languageNode.GetChild("element", nNode);
						string strChildNodeId = (string)langChildNode.Attribute("id", "");
						string strChildNodeText = (string)langChildNode.Attribute("text", "");
						if (strChildNodeId != "")
						{
							// A repeated id within one language throws from Hashtable.Add.
							m_elementLookup.Add(strChildNodeId, strChildNodeText);
						}
					}            
					return true;
				}
			}						
			return false;
		}

		/// <summary>
		/// Gets a language element identified by an element name.
		/// </summary>
		public static string GetElement(string elementName) 
		{
			// Missing ids return an empty string instead of throwing.
			string result = "";
			if (m_elementLookup.ContainsKey(elementName))
			{
				result = (string)m_elementLookup[elementName];
			}
			return result;
		}

		public static string Language
		{
			get { 
				return m_language; 
			}
		}
	}

	/// <summary>
	/// Provides a security API to protect code from tampering
	/// </summary>
	public class Security
	{
		/// <summary>
		/// Encrypt a string.
		/// </summary>
		/// <param name="rawString">string to encrypt.  Must be ascii only, cannot contain special chars such as accents.</param>
		/// <param name="phrase">Phrase used to help initialise the encryption process</param>
		/// <param name="salt">salt used to help initialise the encryption process</param>
		/// <param name="initVector">initVector used to help initialise the encryption process</param>
		public static string EncryptString(string rawString, string phrase, string salt, string initVector)
		{
			// The same phrase, salt and init vector must be passed to DecryptString; the 32
			// derived bytes form a 256-bit key, and the init vector must give exactly 16 ASCII
			// bytes to fit the AES block size.
			byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
			byte[] saltBytes = System.Text.Encoding.ASCII.GetBytes(salt);
			// ASCII encoding turns non-ASCII characters into '?', so they cannot be recovered
			// after decryption.
			byte[] rawBytes = System.Text.Encoding.ASCII.GetBytes(rawString);
			// PasswordDeriveBytes with SHA1 and 2 iterations; both methods must keep identical
			// parameters or decryption yields different bytes.
			System.Security.Cryptography.PasswordDeriveBytes deriveBytes = new System.Security.Cryptography.PasswordDeriveBytes(phrase, saltBytes, "SHA1", 2);
			byte[] keyBytes = deriveBytes.GetBytes(32);
			System.Security.Cryptography.RijndaelManaged provider = new System.Security.Cryptography.RijndaelManaged();
			System.Security.Cryptography.ICryptoTransform transform = provider.CreateEncryptor(keyBytes, initVectorBytes);
			MemoryStream memStream = new MemoryStream();
			System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memStream, transform, System.Security.Cryptography.CryptoStreamMode.Write);
			cryptoStream.Write(rawBytes, 0, rawBytes.Length);
			cryptoStream.FlushFinalBlock();
			byte[] encryptedBytes = memStream.ToArray();

			memStream.Close();
			cryptoStream.Close();
			return Convert.ToBase64String(encryptedBytes);
		}

		/// <summary>
		/// Decrypts a string
		/// </summary>
		/// <param name="encString">The encrypted string</param>
		/// <param name="phrase">The phrase used to encrypt the string</param>
		/// <param name="salt">The salt used to encrypt the string</param>
		/// <param name="initVector">The initvector used to encrypt the string</param>
		public static string DecryptString(string encString, string phrase, string salt, string initVector) 
		{
			byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
			byte[] saltBytes = System.Text.Encoding.ASCII.GetBytes(salt);
			byte[] encryptedBytes = Convert.FromBase64String(encString);
			System.Security.Cryptography.PasswordDeriveBytes deriveBytes = new System.Security.Cryptography.PasswordDeriveBytes(phrase, saltBytes, "SHA1", 2);
			byte[] keyBytes = deriveBytes.GetBytes(32);
			System.Security.Cryptography.RijndaelManaged provider = new System.Security.Cryptography.RijndaelManaged();
			System.Security.Cryptography.ICryptoTransform transform = provider.CreateDecryptor(keyBytes, initVectorBytes);
			MemoryStream memStream = new MemoryStream(encryptedBytes);
			System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memStream, transform, System.Security.Cryptography.CryptoStreamMode.Read);
			// Plain text is never longer than the cipher text, so encryptedBytes.Length is enough room.
			byte[] decryptedBytes = new byte[encryptedBytes.Length];
			// A single Read call is relied on to return all decrypted bytes; only bytesRead bytes
			// are turned back into text.
			int bytesRead = cryptoStream.Read(decryptedBytes, 0, decryptedBytes.Length);
			memStream.Close();
			cryptoStream.Close();
			return System.Text.Encoding.ASCII.GetString(decryptedBytes, 0, bytesRead);
		}
	}

	public class WebDownload
	{
		public delegate void DownloadEvent(EventType eventType);

		public enum EventType
		{
			etBegin,
			etUpdate,
			etComplete,
			etFailed,
			etAborted,
		}

		// Thread and network data used in this class
		System.Threading.Thread m_downloadThread;
		string m_remotePath;
		string m_localPath;
		System.Net.WebClient m_client;
		Exception m_lastException;
		System.Net.WebProxy m_proxy;
		Stream m_remoteStream;
		
		// Information about the current transfer's progress, can be read by other classes using
		// the public properties below
		int m_fileSize;
		int m_progress;

		// event used to notify file is complete (or we've failed)
		DownloadEvent m_downloadEvent;

		bool m_useProxy;

		public WebDownload(string remotePath, string localPath, DownloadEvent downloadEvent) 
		{
			m_remotePath = remotePath;
			m_localPath = localPath;
			m_fileSize = 0;
			m_progress = 0;
			m_downloadEvent = downloadEvent;
			m_useProxy = false;
		}

		/// <summary>
		/// Enabled use of a proxy
		/// </summary>
		/// <param name="proxyAddress">The address of the proxy</param>
		/// <param name="proxyPort">the port of the proxy</param>
		/// <param name="username">username to pass to proxy</param>
		/// <param name="password">password to pass to proxy</param>
		public void EnableProxy(string proxyAddress, string proxyPort, string username, string password)
		{
			m_useProxy = true;

			try 
			{
				m_proxy = new System.Net.WebProxy(proxyAddress + ":" + proxyPort, true);
				m_proxy.Credentials = new System.Net.NetworkCredential(username, password);
				// Selecting the proxy sets the process-wide default, so it affects every later web
				// request, not only this download.
				System.Net.GlobalProxySelection.Select = m_proxy;
			}
			catch 
			{
				// Any failure building the proxy leaves proxying off instead of throwing.
				m_useProxy = false;
			}
		}

		/// <summary>
		/// Disables usage of a proxy
		/// </summary>
		public void DisableProxy()
		{
			m_useProxy = false;
		}

		/// <summary>
		/// Starts the download
		/// </summary>
		public void Begin()
		{
			m_downloadThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.DownloadThread));
			m_downloadThread.Start();
		}

		public void Abort()
		{
			// The aborted event is raised on the caller's thread before the worker is stopped.
			m_downloadEvent(EventType.etAborted);
			m_downloadThread.Abort();
		}

		/// <summary>
		/// Utility method as it holds the download thread
		/// </summary>
		void DownloadThread() 
		{
			const int		speed	= 1000;

			// next open the remote file
			if (AttemptConnection()) 
			{
				FileStream	fileStream	= null;
				try 
				{
					// get file size
					m_fileSize = Convert.ToInt32(m_client.ResponseHeaders["content-length"]);

					// lower our thread priority
					m_downloadThread.Priority = System.Threading.ThreadPriority.BelowNormal;

					// create localfile
					fileStream				= new FileStream(m_localPath, FileMode.Create);
					byte[]		data		= new byte[speed];
					int			bytesRead;

					m_progress				= 0;
					bytesRead				= -1;

					// start event
					m_downloadEvent(EventType.etBegin);

					// The loop ends only when Read returns 0; the update event fires before
					// m_progress grows, so listeners see the previous total.
					while (bytesRead != 0) 
					{
						bytesRead	= 0;
						
						// read from stream
						bytesRead	= m_remoteStream.Read(data, 0, speed);

						// write to local file
						if (bytesRead > 0) 
						{
							fileStream.Write(data, 0, bytesRead);
						}

						// trigger update event
						m_downloadEvent(EventType.etUpdate);

						// update total bytes downloaded
						m_progress		+= bytesRead;
					}
					
					// cleanup
					m_remoteStream.Close();
					fileStream.Close();
					m_client.Dispose();

					// download complete and the local file closed, notify complete event
					m_downloadEvent(EventType.etComplete);
				}
				catch (Exception ex) 
				{
					// Failures after connecting are stored, the streams closed and etFailed
					// raised; an abort has raised etAborted already.
					m_lastException = ex;
					if (fileStream != null)
					{
						fileStream.Close();
					}
					m_remoteStream.Close();
					m_client.Dispose();
					if (!(ex is System.Threading.ThreadAbortException))
					{
						m_downloadEvent(EventType.etFailed);
					}
				}
			}
			else 
			{
				// On a failed connection the exception is available through LastException.
				m_downloadEvent(EventType.etFailed);
			}
		}

		/// <summary>
		/// Utility method
		/// </summary>
		bool AttemptConnection() 
		{
			// Each attempt uses a fresh client; the previous one is disposed first.
			if (m_client != null)
			{
				m_client.Dispose();
			}
			
			m_client = new System.Net.WebClient();

			if (m_useProxy) 
			{
				// Only the proxy credentials are copied to the client; the proxy itself comes from
				// the global selection made in EnableProxy.
				m_client.Credentials = m_proxy.Credentials;
			} 

			return AttemptAccess();
		}

		/// <summary>
		/// Utility method
		/// </summary>
		bool AttemptAccess() 
		{
			try 
			{
				m_remoteStream = m_client.OpenRead(m_remotePath);
				return true;
			}
			catch (Exception ex) 
			{
				m_lastException = ex;
				return false;
			}
		}

		public int FileSize 
		{ 
			get 
			{
				return m_fileSize;
			} 
		}

		public int BytesDownloaded 
		{ 
			get 
			{
				return m_progress;
			} 
		}

		public Exception LastException 
		{ 
			get 
			{
				return m_lastException;
			} 
		}
	}
// Class XmlNode

	/// <summary>
	/// This class describes a node in an XmlDoc file.
	/// </summary>
	public class XmlNode
	{
		// store all attributes locally
		Hashtable	m_attributes;
		string		m_value;

		ArrayList	m_nodes;
		// stores all child nodes
		string		m_path;
		object		m_parent;

		/// <summary>
		/// Create a path only node
		/// </summary>
		public XmlNode(string path) 
		{
			m_path		= path;
			m_value		= "";
			m_attributes= new Hashtable();
			m_nodes		= new ArrayList();
			m_parent	= null;
		}

		/// <summary>
		/// Constructor for creating a new element in the tree
		/// </summary>
		public XmlNode(string path, Hashtable attributes, ref object parentNode) 
		{
			m_path		= path;
			m_value		= "";
			// The passed table is stored as is, so changes to it later show up in this node.
			m_attributes= attributes;
			m_nodes		= new ArrayList();
			m_parent	= parentNode;
		}

		/// <summary>
		/// Retrieves an attribute for this node
		/// </summary>
		/// <remarks>Attributes are string key, and string value pairs</remarks>
		public object Attribute(string key, object defaultValue) 
		{
			if (!m_attributes.ContainsKey(key))
			{
				return defaultValue;
			}

			return m_attributes[key];
		}

		/// <summary>
		/// Sets the value of an attributes
		/// </summary>
		/// <remarks><para>If the attribute doesn't exist it will be created</para><para>Attributes are string key and string value pairs.</para></remarks>
		public void SetAttribute(string key, string attributeValue)
		{
			if (m_attributes.ContainsKey(key))
			{
				m_attributes[key] = attributeValue;
			}
			else
			{
				m_attributes.Add(key, attributeValue);
			}
		}

		/// <summary>
		/// Adds a new child node to this node
		/// </summary>
		public object AddChild(XmlNode newNode) 
		{
			m_nodes.Add(newNode);
			// Returns the added node itself, so callers can descend into it as the new parent.
			return m_nodes[m_nodes.Count - 1];
		}

		/// <summary>
		/// Gets the parent of this node
		/// </summary>
		/// <remarks>Parent is null for the root node, use "==" to test for this.</remarks>
		public object Parent() 
		{
			return m_parent;
		}

		/// <summary>
		/// The total number of child nodes in this node
		/// </summary>
		public int ChildCount() 
		{
			return m_nodes.Count;
		}

		/// <summary>
		/// Gets the child node at an index
		/// </summary>
		public object Child(int index) 
		{
			return m_nodes[index];
		}

		/// <summary>
		/// Gets a child node at a specific index and location
		/// </summary>
		/// <remarks>Child nodes with the same path are grouped together, and sorted in ascending order of index</remarks>
		public object GetChild(string path, int index) 
		{
			// Child paths are full paths from the root, so a child of "a" with name "b" is stored
			// as "a/b"; the search prefixes this node's path.
			string findPath = (m_path != "") ? m_path + "/" + path : path;

			int i = 0;

			for (int n = 0; n < m_nodes.Count; n++) 
			{
				if (((XmlNode)m_nodes[n]).Path == findPath) 
				{
					if (i == index) 
					{
						return m_nodes[n];
					}
					i++;
				}
			}
			// Path leads nowhere so return a node that holds the path only
			return new XmlNode("");
		}

		/// <summary>
		/// Gets the number of child nodes that match the given path
		/// </summary>
		/// <remarks>Useful for finding out how many sibling nodes with the same path exist.</remarks>
		public int ChildCount(string path) 
		{
			string findPath = (m_path != "") ? m_path + "/" + path : path;
     
			int i = 0;

			for (int n = 0; n < m_nodes.Count; n++) 
			{
				if (((XmlNode)m_nodes[n]).Path == findPath) 
				{
					i++;
				}
			}
			return i;
		}

		/// <summary>
		/// Tests for a child node with a given path
		/// </summary>
		public bool HasChild(string path) 
		{
			string findPath = (m_path != "") ? m_path + "/" + path : path;

			for (int n = 0; n < m_nodes.Count; n++) 
			{
				if (((XmlNode)m_nodes[n]).Path == findPath) 
				{
					return true;
				}
			}
			return false;
		}

		// Read-only properties

		/// <summary>
		/// The attributes for this node, represented as a Hashtable.
		/// </summary>
		public Hashtable Attributes 
		{ 
			get 
			{
				return this.m_attributes;
			} 
		}

		/// <summary>
		/// The xml path for this node
		/// </summary>
		public string Path 
		{ 
			get 
			{
				return this.m_path;
			} 
		}

		/// <summary>
		/// The node's xml name
		/// </summary>
		public string Name 
		{ 
			get 
			{
				if (m_path.Length > 0) 
				{
					// The name is the last path segment, "a/b/c" giving "c".
					return m_path.Substring(m_path.LastIndexOf('/') + 1);
				}
				return "";
			} 
		}

		/// <summary>
		/// THe value of the node, for example: <para>&lt;text&gt;This is the node Value&lt;/text&gt;</para>
		/// </summary>
		public string Value 
		{ 
			get 
			{
				return m_value;
			}

			set
			{
				m_value = value;
			}
		}
	} // End Class XmlNode


/// <summary>
/// This file describes an xml data load, modification and creation system.
///
/// </summary>
	public class XmlDoc 
	{
		// Store the root node
		XmlNode	m_rootNode = new XmlNode("");

		/// <summary>
		/// XmlDoc constructor creates an xml tree from the specified file path.
		/// </summary>
		public XmlDoc(string filePath) 
		{
			try 
			{
				System.Xml.XmlTextReader	xmlReader	= new System.Xml.XmlTextReader(filePath);
				// No resolver, so external entities and DTDs are not fetched while reading.
				xmlReader.XmlResolver = null;
				object						parentNode	= m_rootNode;
				string						nodePath	= "";

				while (xmlReader.Read()) 
				{
					switch (xmlReader.NodeType) 
					{
						case System.Xml.XmlNodeType.Element:
							// Paths are built from element names joined by '/', matching the
							// stored path scheme XmlNode searches rely on.
							nodePath					= nodePath + ((nodePath.Length == 0) ? "" : "/") + xmlReader.Name;
							
							bool			bIsEmpty	= xmlReader.IsEmptyElement;
							// parse attributes //
							Hashtable		attributes	= new Hashtable();

							if (xmlReader.HasAttributes) 
							{
								// Parse Attributes
								for (int v = 0; v < xmlReader.AttributeCount; v++) 
								{
									xmlReader.MoveToAttribute(v);
									attributes.Add(xmlReader.Name, xmlReader.Value);
								}
							}

							// add node for this element, all child nodes will now be added to this node.
							parentNode	= ((XmlNode)parentNode).AddChild(new XmlNode(nodePath, attributes, ref parentNode));

							// Self-closing elements produce no EndElement, so the path and parent
							// are stepped back here immediately.
							if (bIsEmpty == true) 
							{
								int nLastSlash	= nodePath.LastIndexOf("/");
								nodePath		= (nLastSlash == -1) ? "" : nodePath.Substring(0, nLastSlash);
								parentNode		= ((XmlNode)parentNode).Parent();
							}
							break;
						case System.Xml.XmlNodeType.EndElement:
							// move up a node in the tree
							int nnLastSlash	= nodePath.LastIndexOf("/");
							nodePath		= (nnLastSlash == -1) ? "" : nodePath.Substring(0, nnLastSlash);
							parentNode		= ((XmlNode)parentNode).Parent();
							break;
						case System.Xml.XmlNodeType.Text:
							((XmlNode)parentNode).Value	= xmlReader.Value;
							break;
						case System.Xml.XmlNodeType.Attribute:
							break;
						default:
							break;
					}
				}	
				xmlReader.Close();
            }
			catch (Exception e) 
			{
				// Parse errors are only printed; the tree keeps whatever was read so far, and an
				// unreadable file gives an empty document.
				Console.WriteLine("Error occurred: " + e.Message);
			}
		}

		/// <summary>
		/// Gets the number of child nodes that exist at a particular node path
		/// </summary>
		public int NodeCount(string path) 
		{
			// Walks the path one segment at a time, always taking the first match at each level,
			// then counts the matches of the last segment under that node.
			string[]	nodes	= path.Split("/".ToCharArray());
			object		node	= m_rootNode;
			int			lev;

			for (lev = 0; lev < nodes.Length; lev++) 
			{
				if (!((XmlNode)node).HasChild(nodes[lev])) 
				{
					return 0;
				}
				else 
				{
					if (lev < nodes.Length - 1) 
					{	// not there yet
						node	= ((XmlNode)node).GetChild(nodes[lev], 0);
					}
					else
					{	// got there, return pointer to node object
						return ((XmlNode)node).ChildCount(nodes[lev]);
					}
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Creates a new node
		/// </summary>
		public XmlNode CreateNode(string path) 
		{
			string[]	nodes;
			object		node;
			int			lev;

			nodes	= path.Split("/".ToCharArray());
			node	= m_rootNode;

			for (lev = 0; lev < nodes.Length; lev++) 
			{
				if (!((XmlNode)node).HasChild(nodes[lev])) 
				{
					// this node doesn't exist yet, so we need to add it
					XmlNode currNode	= (XmlNode)node;
					// Paths are built as the parser builds them, so nodes under the root get no
					// leading "/" and later lookups by path find them.
					node				= currNode.AddChild(new XmlNode(((currNode.Path.Length == 0) ? "" : currNode.Path + "/") + nodes[lev], new Hashtable(), ref node));

				}
				else 
				{
					if (lev < nodes.Length - 1) 
					{	// not there yet
						node	= ((XmlNode)node).GetChild(nodes[lev], 0);
					}
					else
					{	// got there, return pointer to node object
						// Returns the existing first match.
						return (XmlNode)((XmlNode)node).GetChild(nodes[lev], 0);
					}
				}
			}
			// the last part of the path was built above, so node is the new node
			return (XmlNode)node;
		}

		/// <summary>
		/// Gets a specific node location
		/// </summary>
		/// <remarks>The node's child nodes are grouped in order of occurance in this function.</remarks>
		public XmlNode GetNode(string path, int index) 
		{
			string[] nodes;
			object node;
			int lev;

			nodes	= path.Split("/".ToCharArray());
			node	= m_rootNode;
     
			for (lev = 0; lev < nodes.Length; lev++) 
			{
				if (!((XmlNode)node).HasChild(nodes[lev])) 
				{
					// no node is found so abort
					return new XmlNode("/");
				}
				else 
				{
					if (lev < nodes.Length - 1) 
					{	// not there yet
						node	= ((XmlNode)node).GetChild(nodes[lev], 0);
					}
					else
					{	// got there, return pointer to node object
						// An index past the last sibling returns a dummy node with path "/"
						// instead of throwing.
						if (((XmlNode)node).ChildCount(nodes[lev]) <= index) 
						{
							return new XmlNode("/");
						}
						else 
						{
							return (XmlNode)(((XmlNode)node).GetChild(nodes[lev], index));
						}
					}
				}
			}
			return new XmlNode("/");
		}

		/// <summary>
		/// Writes the current infor in the class to a file
		/// </summary>
		public void WriteXml(string filePath) 
		{
			// A null encoding writes UTF-8 without a declaration.
			System.Xml.XmlTextWriter	xmlWriter = new System.Xml.XmlTextWriter(filePath, null);
			WriteNode(m_rootNode, ref xmlWriter);
			xmlWriter.Close();
		}
		/// <summary>
		/// Writes an Xml node, used by WriteXml function.
		/// </summary>
		public void WriteNode(object obj, ref System.Xml.XmlTextWriter xmlWriter) 
		{
			XmlNode	node		= (XmlNode)obj;
			string	nName		= node.Name;

			// The root has no name, so only its children are written as elements.
			if (nName.Length > 0) 
			{
				xmlWriter.WriteStartElement(node.Name);
			}

			ArrayList	keys	= new ArrayList(node.Attributes.Keys);

			for (int m = 0; m < keys.Count; m++) 
			{
				string key	= (string)keys[m];
				xmlWriter.WriteAttributeString(key, (string)node.Attributes[key]);
			}

			for (int l = node.ChildCount(), n = 0; n < l; n++) 
			{
				WriteNode(node.Child(n), ref xmlWriter);
			}
			
			// Text is written after the children, so mixed content comes back in a different
			// order.
			if (node.Value.Length > 0) 
			{
				xmlWriter.WriteString(node.Value);
			}
			
			if (nName.Length > 0) 
			{
				xmlWriter.WriteEndElement();
			}
		}
	} // End public class XmlDoc

	/// <summary>
	/// Specifies the contents sought within a zip archive
	/// </summary>
	public enum ZipContents
	{
		/// <summary>
		/// Locate all files within a zip archive
		/// </summary>
		Files = 0,
		/// <summary>
		/// Locate all contents within a zip archive, files and directories.
		/// </summary>
		All,
		/// <summary>
		/// Locate only directories within a zip archive
		/// </summary>
		Directories,
	}

	public class ZipReader
	{
		string m_path;

		/// <summary>
		/// Creates a new zip reader
		/// </summary>
		/// <param name="path">The zip archive on disk.  Defaults directory to .exe path.</param>
		/// <remarks>Throws a FileNotFoundException if the zip file doesn't exist.</remarks>
		public ZipReader(string path)
		{
			m_path = path;

			if (!System.IO.File.Exists(path))
			{
				throw new System.IO.FileNotFoundException("Archive file not found", path);
			}
		}


		/// <summary>
		/// List the contents of a zip archive
		/// </summary>
		/// <param name="contents">The contents type to return</param>
		/// <returns>Contents in an ArrayList of strings</returns>
		public System.Collections.ArrayList Contents(ZipContents contents)
		{
			System.Collections.ArrayList fileList = new System.Collections.ArrayList();
            
			// Uses the J# runtime's java.util.zip to read the archive in entry order.
			java.io.FileInputStream fis = new java.io.FileInputStream(m_path);
			java.util.zip.ZipInputStream zis = new java.util.zip.ZipInputStream(fis);
			java.util.zip.ZipEntry ze = zis.getNextEntry();

			while(ze != null)
			{
				bool add = false;
				// All entries are returned for All; Files and Directories split on isDirectory.
				if (true == ze.isDirectory() && ZipContents.Directories == contents)
				{
					add = true;
				}
				else if (ZipContents.All == contents)
				{
					add = true;
				}
				else if (false == ze.isDirectory() && ZipContents.Files == contents)
				{
					add = true;
				}
				
				if (add)
				{
					fileList.Add(ze.getName());
				}
				ze = zis.getNextEntry();
			}
			zis.close(); 
			fis.close(); 

			return fileList;
		}

		/// <summary>
		/// Extract specific files within a zip archive to disk
		/// </summary>
		/// <param name="filter">The Windows path and filename to match</param>
		/// <param name="outputPath">The path on disk to place the extracted files</param>
		/// <param name="createDirectories">If true, all directories in the archive are recreated when extracted</param>
		/// <param name="overwrite">Always delete any existing file in the path before extracting an archive match</param>
		/// <remarks><para>Filter paths are Windows paths.  Wildcards (*) are supported in the file portion and extension portions of the filename.</para></remarks>
		public bool Extract(string filter, string outputPath, bool createDirectories, bool overwrite) 
		{
			// Each matching file reopens and scans the whole archive in ExtractFile.
			System.Collections.ArrayList List = Contents(ZipContents.Files);
			bool result = false;

			foreach(string file in List) 
			{
				if (FileUtils.FilterMatch(file.Replace("/", "\\"), filter))
				{
					// The first failed match stops extraction and makes the result false, even
					// after earlier matches were extracted.
					result = ExtractFile(file, outputPath, createDirectories, overwrite);

					if (!result)
					{
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Utility method
		/// </summary>
		bool ExtractFile(string inputFile, string outputDirectory, bool createDirectories, bool overwrite) 
		{
			bool				result		= false;
			java.io.FileInputStream		fis			= new java.io.FileInputStream(m_path);
			java.util.zip.ZipInputStream zis = new java.util.zip.ZipInputStream(fis);
			java.util.zip.ZipEntry ze = zis.getNextEntry();

			while(ze != null)
			{
				// Entry names are compared exactly, with '/' separators as stored in the archive.
				if(ze.getName() == inputFile)
				{
					try
					{
						// do we need to create a directory ?
						String file = inputFile.Replace("/", "\\");
						
						int nPos	= file.LastIndexOf("\\");
						string filename	=  nPos >= 0 ? file.Substring(nPos + 1) : file;
						file = nPos >= 0 ? file.Substring(0, nPos) : "";

						// C# doesn't always load directories as we expected
						if (file.Length > 0 && file[0] == '\\')
						{
							file = file.Substring(1);
						}

						// modify the out directory so it ends with a \
						string outDir = outputDirectory;
						// Throws on an empty output directory because of the index lookup; that
						// exception is caught below and reported as false.
						if (outDir[outDir.Length - 1] != '\\')
						{
							outDir = outDir + "\\";
						}
										
						String outFile = outDir + ((true == createDirectories && file.Length > 0) ? file + "\\" : "") + filename;

						// System.IO and java.io take the host's own separators; on Windows these are no-ops.
						outDir = outDir.Replace('\\', System.IO.Path.DirectorySeparatorChar);
						file = file.Replace('\\', System.IO.Path.DirectorySeparatorChar);
						outFile = outFile.Replace('\\', System.IO.Path.DirectorySeparatorChar);

						// the extracted file has to end up inside the output directory
						string fullOutDir = System.IO.Path.GetFullPath(outDir);
						string fullOutFile = System.IO.Path.GetFullPath(outFile);
						// Entries with ".." or absolute parts that resolve outside the output
						// folder are refused; the exception is caught below and reported as false.
						if (!fullOutFile.StartsWith(fullOutDir, StringComparison.OrdinalIgnoreCase))
						{
							throw new System.IO.IOException("Archive entry lies outside the output directory: " + inputFile);
						}

						// don't need to check for file already exists since we are creating the directory!
						System.IO.Directory.CreateDirectory((true == createDirectories) ? outDir + file : outDir);

						// Delete the file if it already exists and we have overwrite set.
						if (true == overwrite && System.IO.File.Exists(outFile))
						{
							System.IO.File.Delete(outFile);
						}

						java.io.FileOutputStream fos = new java.io.FileOutputStream(outFile, false);
						sbyte[] buffer = new sbyte[1024];
						// Copies the entry until read gives -1 at its end, as an entry whose sizes
						// follow its data reports a size of -1.
						int read;
						try
						{
							while ((read = zis.read(buffer, 0, buffer.Length)) > 0)
							{
								fos.write(buffer, 0, read);
							}
						}
						finally
						{
							fos.close();
						}

						
						result	= true;
					}
					catch(java.util.zip.ZipException)
					{
						result	= false;
					}
					catch(Exception)
					{
                        result = false;
					}
					// Stops at the first entry with the wanted name; later duplicates are never
					// extracted.
					break;
				} 
				ze = zis.getNextEntry();
			} 
			zis.close();
			fis.close();
			return result;
		}
	}
}
