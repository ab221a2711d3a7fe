using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CallbackFS;
using Xunit;

public class RequestTests
{
	/// <summary>
	/// Creates the storage, mounts with a timeout of 3000 and adds the mounting point, in the order
	/// the component requires; OriginatorAndTimeoutInsideAHandler reads that 3000 back from the
	/// request's block.
	/// </summary>
	static CallbackFileSystem Mounted(CallbackFileSystem Fs, String MountingPoint)
	{
		Fs.CreateStorage();
		Fs.MountMedia(3000);
		Fs.AddMountingPoint(MountingPoint);
		return Fs;
	}

	[Fact]
	public void WriteThenReadThroughTheHandlers()
	{
		Dictionary<String, byte[]> Files = new Dictionary<String, byte[]>();
		CallbackFileSystem Fs = new CallbackFileSystem();
		Fs.OnWriteFile = (CallbackFileSystem Sender, CbFsFileInfo FileInfo, IntPtr Context, Int64 Position, byte[] Buffer, Int32 BytesToWrite, ref Int32 BytesWritten) =>
		{
			Files[FileInfo.FileName] = Buffer.Take(BytesToWrite).ToArray();
			BytesWritten = BytesToWrite;
		};
		Fs.OnReadFile = (CallbackFileSystem Sender, CbFsFileInfo FileInfo, IntPtr Context, Int64 Position, byte[] Buffer, Int32 BytesToRead, ref Int32 BytesRead) =>
		{
			byte[] Data = Files[FileInfo.FileName];
			// Reading 4 bytes from position 1 of the 3 stored bytes gives min(4, 3 - 1) = 2, so
			// bytes 2 and 3 are copied and the last two buffer bytes stay 0.
			BytesRead = Math.Min(BytesToRead, Data.Length - (Int32)(Position));
			Array.Copy(Data, Position, Buffer, 0, BytesRead);
		};
		Mounted(Fs, "R1:");
		Object[] Write = { "\\a.txt", IntPtr.Zero, 0L, new byte[] { 1, 2, 3 }, 3, 0 };
		Assert.Equal(0u, SystemStandIn.Request("R1:", "OnWriteFile", Write));
		Assert.Equal(3, Write[5]);
		Object[] Read = { "\\a.txt", IntPtr.Zero, 1L, new byte[4], 4, 0 };
		Assert.Equal(0u, SystemStandIn.Request("R1:", "OnReadFile", Read));
		Assert.Equal(2, Read[5]);
		Assert.Equal(new byte[] { 2, 3, 0, 0 }, Read[3]);
		Fs.DeleteStorage(true);
		// After DeleteStorage(true) the mounting point is gone, so the request answers 3.
		Assert.Equal(3u, SystemStandIn.Request("R1:", "OnReadFile", Read));
	}

	[Fact]
	public void EnumerationKeepsItsContextAcrossCalls()
	{
		String[] Names = { "a.txt", "b.txt" };
		IntPtr Closed = IntPtr.Zero;
		CallbackFileSystem Fs = new CallbackFileSystem();
		Fs.OnEnumerateDirectory = (CallbackFileSystem Sender, CbFsFileInfo DirectoryInfo, ref IntPtr EnumerationContext, String Mask, Boolean Restart, ref Boolean FileFound, ref String FileName, ref DateTime CreationTime, ref DateTime LastAccessTime, ref DateTime LastWriteTime, ref Int64 EndOfFile, ref Int64 AllocationSize, ref Int64 FileId, ref UInt32 FileAttributes) =>
		{
			Int32 Index = Restart? 0: EnumerationContext.ToInt32();
			FileFound = (Index < Names.Length);
			if (FileFound) FileName = Names[Index];
			// The context advances even when nothing is found: a.txt leaves 1, b.txt leaves 2 and
			// the failing third call leaves 3, the value OnCloseEnumeration must receive.
			EnumerationContext = new IntPtr(Index + 1);
		};
		Fs.OnCloseEnumeration = (Sender, DirectoryInfo, EnumerationContext) => Closed = EnumerationContext;
		Mounted(Fs, "E1:");
		Object[] Args = { "\\", IntPtr.Zero, "*", true, false, null, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, 0L, 0L, 0L, 0u };
		List<String> Found = new List<String>();
		while (SystemStandIn.Request("E1:", "OnEnumerateDirectory", Args) == 0 && (Boolean)(Args[4]))
		{
			Found.Add((String)(Args[5]));
			Args[3] = false;
		}
		Assert.Equal(Names, Found);
		// Args[1] holds the context that the last enumeration call left.
		Assert.Equal(0u, SystemStandIn.Request("E1:", "OnCloseEnumeration", "\\", Args[1]));
		Assert.Equal(new IntPtr(3), Closed);
		Fs.Dispose();
	}

	[Fact]
	public void HandlerErrorsAreTheAnswer()
	{
		CallbackFileSystem Fs = new CallbackFileSystem();
		Fs.OnDeleteFile = (Sender, FileInfo) => { throw new ECBFSError(5u); };
		Fs.OnFlushFile = (Sender, FileInfo) => { throw new InvalidOperationException(); };
		Mounted(Fs, "H1:");
		// An ECBFSError's code becomes the answer and any other exception answers 1359; a request
		// for a handler with nothing assigned answers 0.
		Assert.Equal(5u, SystemStandIn.Request("H1:", "OnDeleteFile", "\\a.txt"));
		Assert.Equal(1359u, SystemStandIn.Request("H1:", "OnFlushFile", "\\a.txt"));
		Assert.Equal(0u, SystemStandIn.Request("H1:", "OnCloseVolume"));
		Fs.Dispose();
	}

	[Fact]
	public unsafe void OriginatorAndTimeoutInsideAHandler()
	{
		IntPtr Token = IntPtr.Zero;
		Boolean Reset = false;
		CallbackFileSystem Fs = new CallbackFileSystem();
		Fs.OnGetVolumeId = (CallbackFileSystem Sender, ref UInt32 VolumeID) =>
		{
			Token = Sender.GetOriginatorToken();
			Reset = Sender.ResetTimeout(5000);
			VolumeID = 7;
		};
		Mounted(Fs, "T1:");
		Module1.Storage Storage = Module1.FindMountingPoint("T1:");
		Assert.Equal(3000u, Storage.VCB->Timeout);
		Object[] Args = { 0u };
		Assert.Equal(0u, SystemStandIn.Request("T1:", "OnGetVolumeId", Args));
		Assert.Equal(7u, Args[0]);
		Assert.Equal(Process.GetCurrentProcess().Id, Token.ToInt32());
		Assert.True(Reset);
		Assert.Equal(5000u, Storage.VCB->Timeout);
		Fs.Dispose();
	}

	[Fact]
	public void EjectionFiresOnStorageEjected()
	{
		Boolean Ejected = false;
		CallbackFileSystem Fs = Mounted(new CallbackFileSystem(), "J1:");
		// Assigned after mounting; the handler is looked up when the request is served, so it
		// still fires.
		Fs.OnStorageEjected = Sender => Ejected = true;
		Assert.Equal(0u, SystemStandIn.Eject("J1:"));
		Assert.True(Ejected);
		Assert.False(Fs.Active);
		// Ejection already removed the storage from the driver, yet DeleteStorage still succeeds
		// and leaves no storage present.
		Fs.DeleteStorage();
		Assert.False(Fs.StoragePresent);
		Assert.Null(Module1.FindMountingPoint("J1:"));
	}

	[Fact]
	public void MountAndUnmountFireTheirHandlers()
	{
		List<String> Fired = new List<String>();
		CallbackFileSystem Fs = new CallbackFileSystem();
		Fs.OnMount = Sender => Fired.Add("mount");
		Fs.OnUnmount = Sender => Fired.Add("unmount");
		Fs.CreateStorage();
		Fs.MountMedia(0);
		Fs.UnmountMedia();
		Assert.Equal(new[] { "mount", "unmount" }, Fired);
		Fs.DeleteStorage();
	}
}
