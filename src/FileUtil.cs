/*
 * Wraps System.IO file and folder operations, logging deletes, directory creation and writes
 * through Util.Log. For a missing target, the read and listing helpers return null instead of
 * throwing.
 */
using System;
using System.IO;

public class FileUtil {
	
	/// <summary>
	/// Copies the files at each level, then recurses into each subdirectory when copySubDirs is
	/// set. Overwrite is false, so a file already at the destination throws IOException.
	/// </summary>
	public static void CopyDirectory(string sourceDirPath, string destDirPath, bool copySubDirs) {
		DirectoryInfo dir = new DirectoryInfo(sourceDirPath);
		
		if (!dir.Exists) {
			throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirPath);
		}
		
		// Subdirectories are listed before destDirPath is created, so a destination made directly
		// inside the source does not appear here and is not copied into itself.
		DirectoryInfo[] dirs = dir.GetDirectories();
		if (!Directory.Exists(destDirPath)) {
			Directory.CreateDirectory(destDirPath);
		}
		
		FileInfo[] files = dir.GetFiles();
		foreach (FileInfo file in files) {
			string tempPath = Path.Combine(destDirPath, file.Name);
			file.CopyTo(tempPath, false);
		}
		
		if (copySubDirs) {
			foreach (DirectoryInfo subdir in dirs) {
				string tempPath = Path.Combine(destDirPath, subdir.Name);
				CopyDirectory(subdir.FullName, tempPath, copySubDirs);
			}
		}
	}
	
	public static bool Exists(string path) {
		return File.Exists(path);
	}
	
	public static void Delete(string path) {
		Util.Log("DELETING FILE: " + path);
		File.Delete(path);
	}
	
	public static void DeleteDirectory(string path) {
		Util.Log("DELETING DIRECTORY: " + path);
		Directory.Delete(path, true);
	}
	
	public static void EnsureDirectory(string path) {
		if (!Directory.Exists(path)) {
			Util.Log("CREATING DIRECTORY: " + path);
			Directory.CreateDirectory(path);
		}
	}
	
	public static byte[] ReadFileBytes(string path) {
		if (!File.Exists(path)) return null;
		return File.ReadAllBytes(path);
	}
	
	/// <summary>
	/// New bytes go to path.tmp first. An existing path is then swapped out by File.Replace, which
	/// keeps the old contents as path.bak.
	/// </summary>
	public static void WriteFileBytes(string path, byte[] bytes) {
		Util.Log("WRITING FILE: " + path);
		
		// Writing
		File.WriteAllBytes(path + ".tmp", bytes);

		// Replacing
		if (File.Exists(path)) File.Replace(path + ".tmp", path, path + ".bak");
		else File.Move(path + ".tmp", path);
	}
	
	/// <summary>
	/// Keeps only the text after the last '/', so data/a.bin gives a.bin. With no '/', LastIndexOf
	/// returns -1 and the whole path stays.
	/// </summary>
	public static string[] FilesInPath(string path) {
		if (!Directory.Exists(path)) return null;
		string[] paths = Directory.GetFiles(path);
		for (var i = 0; i < paths.Length; i++) {
			int lastPos = paths[i].LastIndexOf("/");
			paths[i] = paths[i].Substring(lastPos + 1, paths[i].Length - lastPos - 1);
		}
		return paths;
	}
	
	public static string[] DirectoriesInPath(string path) {
		if (!Directory.Exists(path)) return null;
		string[] paths = Directory.GetDirectories(path);
		for (var i = 0; i < paths.Length; i++) {
			int lastPos = paths[i].LastIndexOf("/");
			paths[i] = paths[i].Substring(lastPos + 1, paths[i].Length - lastPos - 1);
		}
		return paths;
	}
}
