/*
 * Mounts an in-memory drive at Z: whose files live in a static dictionary of MemoryStreams, then
 * exercises it by sending requests through SystemStandIn. Main assigns the handlers first. It then
 * creates the storage, mounts the media and adds the mounting point, in that order, before any
 * request can reach the handlers. Each request carries an argument array whose ref slots the
 * handler fills, so results are read back from that same array. Check turns a non-zero answer into
 * an ECBFSError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CallbackFS;

/// <summary>
/// Serves an in-memory drive through CallbackFileSystem's handlers and sends it a few requests
/// through the system stand-in.
/// </summary>
class Program
{
	/// <summary>
	/// Keys are full paths with their leading backslash, compared ignoring case, so \Hello.txt and
	/// \hello.txt name one file; every handler and UsedSectors share this map.
	/// </summary>
	static Dictionary<String, MemoryStream> mFiles = new Dictionary<String, MemoryStream>(StringComparer.OrdinalIgnoreCase);

	static void Main()
	{
		CallbackFileSystem Fs = new CallbackFileSystem();
		Fs.OnGetVolumeSize = (CallbackFileSystem Sender, ref Int64 TotalNumberOfSectors, ref Int64 NumberOfFreeSectors) => { TotalNumberOfSectors = 2048; NumberOfFreeSectors = 2048 - UsedSectors(Sender); };
		Fs.OnGetVolumeLabel = (CallbackFileSystem Sender, ref String VolumeLabel) => { VolumeLabel = "MEMORY"; };
		Fs.OnCreateFile = (CallbackFileSystem Sender, String FileName, UInt32 DesiredAccess, UInt32 FileAttributes, UInt32 ShareMode, ref IntPtr FileHandleContext) => { mFiles[FileName] = new MemoryStream(); };
		// A missing name throws ECBFSError with code 2, which comes back as the request's answer,
		// as the print for the deleted notes.txt shows.
		Fs.OnOpenFile = (CallbackFileSystem Sender, String FileName, UInt32 DesiredAccess, UInt32 ShareMode, ref IntPtr FileHandleContext) => { if (!mFiles.ContainsKey(FileName)) throw new ECBFSError(2u); };
		Fs.OnWriteFile = (CallbackFileSystem Sender, CbFsFileInfo FileInfo, IntPtr FileHandleContext, Int64 Position, byte[] Buffer, Int32 BytesToWrite, ref Int32 BytesWritten) =>
		{
			MemoryStream File = mFiles[FileInfo.FileName];
			File.Position = Position;
			File.Write(Buffer, 0, BytesToWrite);
			BytesWritten = BytesToWrite;
		};
		Fs.OnReadFile = (CallbackFileSystem Sender, CbFsFileInfo FileInfo, IntPtr FileHandleContext, Int64 Position, byte[] Buffer, Int32 BytesToRead, ref Int32 BytesRead) =>
		{
			MemoryStream File = mFiles[FileInfo.FileName];
			File.Position = Position;
			BytesRead = File.Read(Buffer, 0, BytesToRead);
		};
		Fs.OnGetFileInfo = (CallbackFileSystem Sender, String FileName, ref Boolean FileExists, ref DateTime CreationTime, ref DateTime LastAccessTime, ref DateTime LastWriteTime, ref Int64 EndOfFile, ref Int64 AllocationSize, ref Int64 FileId, ref UInt32 FileAttributes) =>
		{
			MemoryStream File;
			FileExists = mFiles.TryGetValue(FileName, out File);
			if (FileExists) EndOfFile = File.Length;
		};
		Fs.OnEnumerateDirectory = (CallbackFileSystem Sender, CbFsFileInfo DirectoryInfo, ref IntPtr EnumerationContext, String Mask, Boolean Restart, ref Boolean FileFound, ref String FileName, ref DateTime CreationTime, ref DateTime LastAccessTime, ref DateTime LastWriteTime, ref Int64 EndOfFile, ref Int64 AllocationSize, ref Int64 FileId, ref UInt32 FileAttributes) =>
		{
			// The context is the index of the next entry in the sorted listing.
			Int32 Index = Restart? 0: EnumerationContext.ToInt32();
			// The listing is rebuilt and sorted on every call, so the index in the context names
			// the same entry only while no file is added or removed between calls.
			List<String> Names = new List<String>(mFiles.Keys);
			Names.Sort(StringComparer.OrdinalIgnoreCase);
			FileFound = (Index < Names.Count);
			if (!FileFound) return;
			FileName = Names[Index].TrimStart('\\');
			EndOfFile = mFiles[Names[Index]].Length;
			EnumerationContext = new IntPtr(Index + 1);
		};
		Fs.OnDeleteFile = (CallbackFileSystem Sender, CbFsFileInfo FileInfo) => { mFiles.Remove(FileInfo.FileName); };

		Fs.CreateStorage();
		Fs.MountMedia(0);
		Fs.AddMountingPoint("Z:");

		byte[] Text = Encoding.UTF8.GetBytes("Hello from an in-memory drive");
		IntPtr Context = IntPtr.Zero;
		Check(SystemStandIn.Request("Z:", "OnCreateFile", "\\hello.txt", 3u, 0u, 0u, Context));
		Check(SystemStandIn.Request("Z:", "OnCreateFile", "\\notes.txt", 3u, 0u, 0u, Context));
		Check(SystemStandIn.Request("Z:", "OnWriteFile", "\\hello.txt", Context, 0L, Text, Text.Length, 0));
		Check(SystemStandIn.Request("Z:", "OnOpenFile", "\\hello.txt", 1u, 0u, Context));
		// Slots follow the handler's parameters after Sender: path, context, position, buffer and
		// count, then BytesRead in slot 5, which the handler fills; for the 29-byte text it
		// becomes 29.
		Object[] Read = { "\\hello.txt", Context, 0L, new byte[64], 64, 0 };
		Check(SystemStandIn.Request("Z:", "OnReadFile", Read));
		Console.WriteLine("Read back from Z:\\hello.txt: " + Encoding.UTF8.GetString((byte[])(Read[3]), 0, (Int32)(Read[5])));
		Object[] Info = { "\\hello.txt", false, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, 0L, 0L, 0L, 0u };
		Check(SystemStandIn.Request("Z:", "OnGetFileInfo", Info));
		Console.WriteLine("Size of Z:\\hello.txt: " + Info[5] + " bytes");
		Check(SystemStandIn.Request("Z:", "OnDeleteFile", "\\notes.txt"));
		Console.WriteLine("Opening the deleted Z:\\notes.txt answers " + SystemStandIn.Request("Z:", "OnOpenFile", "\\notes.txt", 1u, 0u, Context));

		Console.WriteLine("Listing of Z:\\");
		Object[] Entry = { "\\", IntPtr.Zero, "*", true, false, null, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, 0L, 0L, 0L, 0u };
		for (Check(SystemStandIn.Request("Z:", "OnEnumerateDirectory", Entry)); (Boolean)(Entry[4]); Check(SystemStandIn.Request("Z:", "OnEnumerateDirectory", Entry)))
		{
			Console.WriteLine("  " + Entry[5] + "  " + Entry[9] + " bytes");
			// Clearing Restart makes the following calls continue from the context the handler
			// left in slot 1.
			Entry[3] = false;
		}

		Object[] Size = { 0L, 0L };
		Check(SystemStandIn.Request("Z:", "OnGetVolumeSize", Size));
		Object[] Label = { null };
		Check(SystemStandIn.Request("Z:", "OnGetVolumeLabel", Label));
		Console.WriteLine("Volume " + Label[0] + ": " + Size[0] + " sectors of " + Fs.SectorSize + " bytes, " + Size[1] + " free");

		// With true the mounting point Z: is removed too; without it the delete fails while a
		// mounting point remains.
		Fs.DeleteStorage(true);
		Console.WriteLine("Storage deleted");
	}

	static Int64 UsedSectors(CallbackFileSystem Fs)
	{
		Int64 Sectors = 0;
		// Rounds each file up to whole sectors: with 512-byte sectors the 29-byte hello.txt takes
		// (29 + 511) / 512 = 1, and an empty file takes 0.
		foreach (MemoryStream File in mFiles.Values) Sectors += (File.Length + Fs.SectorSize - 1) / Fs.SectorSize;
		return Sectors;
	}

	static void Check(UInt32 Answer)
	{
		if (Answer != 0) throw new ECBFSError(Answer);
	}
}
