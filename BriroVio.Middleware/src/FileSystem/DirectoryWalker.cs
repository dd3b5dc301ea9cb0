using System.IO;

namespace BriroVio.Middleware.FileSystem
{
	/// <summary>
	/// The DirectoryWalker class encapsulates the functionality
	/// to enumerate a directory. The class provides two methods
	/// which are used during the enumeration: OnDirectory and 
	/// OnFile. The files contained in the directory are reported 
	/// before its subdirectories.
	/// </summary>
	public class DirectoryWalker 
	{
		/// <summary>
		/// Enumerates the files and then the subdirectories of a directory.
		/// </summary>

		public void Walk(string path) 
		{
			string directoryPath = path;
			
			// Preserve trailing backslash (if any) and
			// append '.' - meaning current directory to getfiles()
			//
			if(directoryPath.Length == 0)
			{
				directoryPath += "." + Path.DirectorySeparatorChar;
			}
			else
			{
				switch(directoryPath[directoryPath.Length - 1])
				{
					case ':':
					case '\\':
					case '/':
					break;
				default:
					directoryPath = directoryPath + Path.DirectorySeparatorChar;
					break;
				}
			}

			DirectoryInfo di = new DirectoryInfo(directoryPath);
			FileInfo[] files = di.GetFiles();
			DirectoryInfo[] dirs = di.GetDirectories();
			
			// Call OnFile for each file 
			foreach(FileInfo fi in files)
			{
				OnFile(path, fi.FullName);
			}

			// Then call OnDirectory for each directory
			foreach(DirectoryInfo directoryInfo in dirs)
			{
				OnDirectory(path, directoryInfo.FullName);
			}
		}

		/// <summary>
		/// The extension should implement OnFile if
		/// it is interested in being informed when 
		/// a file is enumerated.
		/// </summary>
		protected virtual void OnFile(string path, string fileName)
		{
			// Default implementation does 
			// nothing.
		}

		/// <summary>
		/// The extension should implement OnDirectory
		/// if it is interested in being informed when
		/// a directory is enumerated. The enumeration
		/// is not recursive unless the extension walks
		/// into the directory itself.
		/// </summary>
		protected virtual void OnDirectory(string path, string fileName) 
		{
			// Default implementation does 
			// nothing.
		}
	}
}
