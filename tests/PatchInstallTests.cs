/*
 * Tests patch installation end to end. The static helpers build patch files byte by byte: UTF-16
 * commands, Deflate-packed data files, a UTF-16 JSON header and Octodiff deltas. Publish writes
 * them into a cdn folder inside the device folder, and RunPatch points UpdatePatches_Async at that
 * folder as a file URI, then pumps the player loop until the status callback reports an end code.
 * Other tests step Apply directly through Drive with files held in memory, or check how the
 * version path and the installed version file are read. xUnit builds a new instance for each test,
 * so each test gets its own DeviceFolder, disposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using LibPatchApply;
using UnityEngine;
using Xunit;

// Patches: AssetManager.UpdatePatches_Async downloads a patch (a header and LibPack data files of
// commands, with Octodiff deltas) from the CDN and applies it to the device's content folder, as
// GameFlow.UpdatePatches runs it before listing the patched content.
public class PatchInstallTests : IDisposable
{
	/// <summary>
	/// The delta test traces over these 14 bytes: copying {0,5} gives "AAAA-", the new data adds
	/// "XY-", and copying {10,4} gives "CCCC", making "AAAA-XY-CCCC".
	/// </summary>
	static readonly byte[] OldBundle = Encoding.ASCII.GetBytes("AAAA-BBBB-CCCC");
	/// <summary>
	/// Maps Assets/Hero.prefab to heroes.unity3d in package 00_base, which is how the full-install
	/// test can load the prefab once the package is listed.
	/// </summary>
	static readonly byte[] Manifest = Encoding.ASCII.GetBytes("{\"packageID\":\"00_base\",\"assetList\":{\"assetInfo\":[{\"sourcePath\":\"Assets/Hero.prefab\",\"packageRoot\":\"Android/00_base\",\"bundlePath\":\"heroes.unity3d\"}]}}");

	DeviceFolder device = new DeviceFolder();
	string cdn;

	public PatchInstallTests()
	{
		PlayerLoop.Reset();
		// A path under the device folder; RunPatch hands it to the patcher as an absolute file
		// URI.
		cdn = device.File("cdn");
	}

	public void Dispose()
	{
		device.Dispose();
	}

	// One command of a data file: type, name length (bytes of UTF-16), name, then for files the
	// data length and data.
	static byte[] Cmd(Apply.PatchCmds cmd, string name, byte[] data = null)
	{
		// BinaryWriter writes little-endian. For example, Cmd(AddFold, "00_base") is 1 type byte,
		// the ushort 14 (7 UTF-16 chars at 2 bytes each) and 14 name bytes, so 17 bytes in all.
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		byte[] n = Encoding.Unicode.GetBytes(name);
		w.Write((byte)cmd);
		w.Write((ushort)n.Length);
		w.Write(n);
		// Folder and delete commands pass no data and so write no length; an empty array would
		// still write a zero length.
		if (data != null) {
			w.Write(data.Length);
			w.Write(data);
		}
		return ms.ToArray();
	}

	// A data file: the commands Deflate-packed, then the count of commands starting in it.
	static byte[] DataFile(int commands, byte[] content)
	{
		MemoryStream ms = new MemoryStream();
		// leaveOpen is true, so disposing the DeflateStream flushes the packed bytes without
		// closing ms, which still has to take the count.
		using (DeflateStream deflate = new DeflateStream(ms, CompressionLevel.Optimal, true)) {
			deflate.Write(content, 0, content.Length);
		}
		// The count goes low byte first, so 6 is written as 06 00; only its low 16 bits are kept.
		ms.WriteByte((byte)commands);
		ms.WriteByte((byte)(commands >> 8));
		return ms.ToArray();
	}

	static byte[] Header(int files, int commands, int maxUnpacked, string extra = ",\"NumOutputCmds\":")
	{
		// For example, Header(2, 6, 4096) gives
		// {"NumOutputFiles":2,"NumOutputCmds":6,"MaxUnpFileLen":4096,"TotalOutputFileLen":4321}.
		// The file count includes the header itself: 2 means the header plus one data file. The
		// extra argument replaces the key before the command count so a test can misname it.
		return Encoding.Unicode.GetBytes("{\"NumOutputFiles\":" + files + extra + commands + ",\"MaxUnpFileLen\":" + maxUnpacked + ",\"TotalOutputFileLen\":4321}");
	}

	// An Octodiff delta of copies ({start, length}) from the base file and new data (byte[]).
	// Its expected hash is zeros: the patcher does not check it.
	static byte[] Delta(params object[] commands)
	{
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		w.Write(Encoding.ASCII.GetBytes("OCTODELTA"));
		w.Write((byte)1);
		// BinaryWriter.Write(string) puts a length prefix before the UTF-8 bytes, so this writes 5
		// bytes. The whole preamble up to ">>>" is 42 bytes.
		w.Write("SHA1");
		w.Write(20);
		w.Write(new byte[20]);
		w.Write(Encoding.ASCII.GetBytes(">>>"));
		// A new-data command is 0x80, an 8-byte length and the bytes; a copy is 0x60, an 8-byte
		// start and an 8-byte length. Any argument that is not a byte[] is cast to long[].
		foreach (object c in commands) {
			byte[] data = c as byte[];
			if (data != null) {
				w.Write((byte)0x80);
				w.Write((long)data.Length);
				w.Write(data);
			} else {
				w.Write((byte)0x60);
				w.Write(((long[])c)[0]);
				w.Write(((long[])c)[1]);
			}
		}
		return ms.ToArray();
	}

	static byte[] Concat(params byte[][] parts)
	{
		return parts.SelectMany(p => p).ToArray();
	}

	/// <summary>
	/// File i gets the CDN name for index i, so files[0] is the header and the rest are data files
	/// in order. Calling with an empty old version publishes the full-install set.
	/// </summary>
	void Publish(string oldVersion, string newVersion, params byte[][] files)
	{
		for (int i = 0; i < files.Length; i++) {
			string name = Apply.MakeCdnFilename("RaidHQ", "Android", oldVersion, newVersion, "00", i);
			// The CDN name can contain folders, so they are created before the write.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(cdn, name)));
			File.WriteAllBytes(Path.Combine(cdn, name), files[i]);
		}
	}

	// A full install of version 5: the package folder, its manifest and bundle, and the version file.
	void PublishFullInstall()
	{
		// Creates and enters 00_base, writes the manifest and bundle there, returns to the root
		// with an empty CngFold and writes the version file. That makes six commands, as the
		// header and the count both say.
		byte[] commands = Concat(Cmd(Apply.PatchCmds.AddFold, "00_base"), Cmd(Apply.PatchCmds.CngFold, "00_base"),
			Cmd(Apply.PatchCmds.AddFile, "contentinfo.txt", Manifest), Cmd(Apply.PatchCmds.AddFile, "heroes.unity3d", OldBundle),
			Cmd(Apply.PatchCmds.CngFold, ""), Cmd(Apply.PatchCmds.AddFile, "PatchVersion.txt", Encoding.ASCII.GetBytes("{\"version\":\"5\"}")));
		Publish("", "5", Header(2, 6, 4096), DataFile(6, commands));
	}

	// What each status said when it was reported (the patcher reuses a status object).
	struct Report
	{
		public AssetManager.PatchApplyStatusCode statusCode;
		public string versions;
		public int totalDownloadSize;
	}

	/// <summary>
	/// The target version is always "5". A Report is copied from each status as it arrives, and the
	/// loop is pumped until Complete or ErrorNoDiscSpace, the only end codes these tests wait for.
	/// </summary>
	List<Report> RunPatch(string oldVersion)
	{
		List<Report> statuses = new List<Report>();
		bool ended = false;
		AssetManager.Instance.StartCoroutine(AssetManager.Instance.UpdatePatches_Async(new Uri(cdn).AbsoluteUri, "RaidHQ", "Android", oldVersion, "5", s => {
			if (s.statusCode == AssetManager.PatchApplyStatusCode.HeaderDownloaded) {
				// Sets continuePatch when the header arrives, so the run carries on to the data
				// files.
				s.continuePatch = true;
			}
			statuses.Add(new Report { statusCode = s.statusCode, versions = s.oldVersion + ">" + s.newVersion, totalDownloadSize = s.totalDownloadSize });
			// The |= keeps ended true once an end code has been seen.
			ended |= s.statusCode == AssetManager.PatchApplyStatusCode.Complete || s.statusCode == AssetManager.PatchApplyStatusCode.ErrorNoDiscSpace;
		}));
		DeviceFolder.RunUntil(() => ended);
		return statuses;
	}

	static string[] VersionsTried(List<Report> statuses)
	{
		// One VersionInfo status per attempt, in order, as "old>new". The full-install fallback
		// shows an empty old version, as in ">5".
		return statuses.Where(s => s.statusCode == AssetManager.PatchApplyStatusCode.VersionInfo).Select(s => s.versions).ToArray();
	}

	string Installed(string path)
	{
		return device.File("StreamingAssets/Android/" + path);
	}

	[Fact]
	public void FullInstallReplacesTheContentFolderAndListsThePatchedPackage()
	{
		// This file predates the install; its absence afterwards shows the full install replaced
		// the folder instead of merging into it.
		device.Write("StreamingAssets/Android/stale.txt", new byte[1]);
		PublishFullInstall();

		List<Report> statuses = RunPatch("0");

		Assert.Equal(AssetManager.PatchApplyStatusCode.Complete, statuses.Last().statusCode);
		// 4321 is the TotalOutputFileLen fixed in every Header.
		Assert.Equal(4321, statuses.Single(s => s.statusCode == AssetManager.PatchApplyStatusCode.HeaderDownloaded).totalDownloadSize);
		Assert.False(File.Exists(Installed("stale.txt")));
		Assert.Equal(OldBundle, File.ReadAllBytes(Installed("00_base/heroes.unity3d")));
		Assert.Equal("5", AssetManager.Instance.ReadPatchDataVersion("Android"));

		bool listed = false;
		// The callback only flags completion; the listing is what lets LoadAsset resolve the
		// prefab through the installed manifest.
		AssetManager.Instance.StartCoroutine(AssetManager.Instance.UpdatePatchContent(new[] { "00_base" }, "Android", r => listed = true));
		DeviceFolder.RunUntil(() => listed);
		Assert.NotNull(AssetManager.LoadAsset("Assets/Hero.prefab", false).LoadedObject);
	}

	[Fact]
	public void PatchOfAnInstalledVersionAppliesADeltaSpreadOverTwoDataFiles()
	{
		device.Write("StreamingAssets/Android/00_base/heroes.unity3d", OldBundle);
		device.Write("StreamingAssets/Android/00_base/obsolete.txt", new byte[1]);
		device.Write("StreamingAssets/Android/keep.txt", new byte[1]);
		byte[] delta = Delta(new long[] { 0, 5 }, Encoding.ASCII.GetBytes("XY-"), new long[] { 10, 4 });
		byte[] commands = Concat(Cmd(Apply.PatchCmds.CngFold, "00_base"), Cmd(Apply.PatchCmds.DelFile, "obsolete.txt"), Cmd(Apply.PatchCmds.PatFile, "heroes.unity3d", delta));
		// The PatFile command is 123 bytes, 88 of them delta, so the last 20 bytes fall inside its
		// delta. The command therefore spans both data files, and the second file's count is 0
		// because no command starts in it.
		int split = commands.Length - 20;
		Publish("4", "5", Header(3, 3, 4096), DataFile(3, commands.Take(split).ToArray()), DataFile(0, commands.Skip(split).ToArray()));

		List<Report> statuses = RunPatch("4");

		Assert.Equal(new[] { "4>5" }, VersionsTried(statuses));
		Assert.Equal(AssetManager.PatchApplyStatusCode.Complete, statuses.Last().statusCode);
		Assert.Equal("AAAA-XY-CCCC", File.ReadAllText(Installed("00_base/heroes.unity3d")));
		Assert.False(File.Exists(Installed("00_base/obsolete.txt")));
		// Unlike a full install, a patch leaves files that its commands do not name.
		Assert.True(File.Exists(Installed("keep.txt")));
		Assert.False(File.Exists(Installed("_P_T_M_P_")));
	}

	[Fact]
	public void AFailedPatchStartsAgainAsAFullInstall()
	{
		device.Write("StreamingAssets/Android/keep.txt", new byte[1]);
		// The 4>5 data file is not built by DataFile, so the patch fails and the run retries from
		// nothing, which clears keep.txt.
		Publish("4", "5", Header(2, 1, 4096), new byte[] { 1, 2, 3, 4, 5, 1, 0 });
		PublishFullInstall();

		List<Report> statuses = RunPatch("4");

		Assert.Equal(new[] { "4>5", ">5" }, VersionsTried(statuses));
		Assert.Equal(AssetManager.PatchApplyStatusCode.Complete, statuses.Last().statusCode);
		Assert.False(File.Exists(Installed("keep.txt")));
		Assert.Equal("5", AssetManager.Instance.ReadPatchDataVersion("Android"));
	}

	[Fact]
	public void AFileErrorEndsThePatchWithoutRetrying()
	{
		byte[] delta = Delta(new long[] { 0, 5 });
		// The base file for this PatFile does not exist. The error is reported as ErrorNoDiscSpace
		// and no second attempt follows.
		Publish("4", "5", Header(2, 1, 4096), DataFile(1, Cmd(Apply.PatchCmds.PatFile, "missing.unity3d", delta)));

		List<Report> statuses = RunPatch("4");

		Assert.Equal(new[] { "4>5" }, VersionsTried(statuses));
		Assert.Equal(AssetManager.PatchApplyStatusCode.ErrorNoDiscSpace, statuses.Last().statusCode);
	}

	// The patcher driven as UpdatePatches_Async drives it, with the files handed in from memory.
	static Apply.StepData Drive(Apply pa, Dictionary<int, byte[]> files)
	{
		// The 10000-step cap turns a patcher that never reaches Done or Error into a
		// TimeoutException instead of a hang.
		for (int i = 0; i < 10000; i++) {
			Apply.StepData sd = pa.Step();
			if (sd.Cmd == Apply.StepCmds.AsyncDownloadFile) {
				// The requested name's file part, without extension, is parsed as the index used
				// as the dictionary key; an index that is not in the dictionary throws.
				sd.Data = files[int.Parse(Path.GetFileNameWithoutExtension(sd.Filename))];
			} else if (sd.Cmd == Apply.StepCmds.Done || sd.Cmd == Apply.StepCmds.Error) {
				return sd;
			}
		}
		throw new TimeoutException();
	}

	[Theory]
	[InlineData("corrupt data", "Decompress -2")]
	[InlineData("short buffer", "Decompress -1")]
	[InlineData("path outside root", "Path outside local root")]
	[InlineData("header without command count", "NumOutputCmds")]
	public void BadPatchDataStopsThePatcherWithAnError(string fault, string message)
	{
		// The 600-byte payload makes the command larger than the 64-byte MaxUnpFileLen used in the
		// short-buffer case, which fails with -1.
		byte[] file = Cmd(Apply.PatchCmds.AddFile, fault == "path outside root" ? "../escaped.txt" : "a.txt", new byte[600]);
		Dictionary<int, byte[]> files = new Dictionary<int, byte[]> {
			{ 0, Header(2, 1, fault == "short buffer" ? 64 : 4096, fault == "header without command count" ? ",\"NumCmds\":" : ",\"NumOutputCmds\":") },
			{ 1, fault == "corrupt data" ? new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 1, 0 } : DataFile(1, file) }
		};
		string root = device.File("StreamingAssets/Android");
		Apply pa = new Apply();
		pa.Init("RaidHQ", "Android", "4", "5", root);
		// Before any step has read the header, the total download size is -1.
		Assert.Equal(-1, PatchHelper.TotalDownloadSize(pa));

		Apply.StepData sd = Drive(pa, files);

		Assert.Equal(Apply.StepCmds.Error, sd.Cmd);
		Assert.Contains(message, sd.Excep.Message);
		// Once in Error, a further Step still returns Error.
		Assert.Equal(Apply.StepCmds.Error, pa.Step().Cmd);
		// The "../" name must not produce a file in the folder above the root.
		Assert.False(File.Exists(device.File("StreamingAssets/escaped.txt")));
	}

	[Theory]
	[InlineData("3", "5", "3:5")]
	[InlineData("2", "5", "0:5")]
	[InlineData("2", "7", ":")]
	[InlineData("4", "", "4:6")]
	public void PatchPathStartsFromTheInstalledVersionElseFromNothing(string installed, string filter, string expected)
	{
		// Traces: installed 3 with filter 5 takes "3:5". Installed 2 has no path, so it falls back
		// to the one from "0". Filter 7 matches nothing and yields empty key and value. An empty
		// filter with installed 4 takes "4:6".
		KeyValuePair<string, string> path = AssetManager.Instance.ResolvePatchUpdatePath(installed, filter, new[] { "0:5", "3:5", "4:6" });
		Assert.Equal(expected, path.Key + ":" + path.Value);
	}

	[Fact]
	public void AMissingOrUnreadableVersionFileMeansNothingInstalled()
	{
		Assert.Equal("0", AssetManager.Instance.ReadPatchDataVersion("Android"));
		device.Write("StreamingAssets/Android/PatchVersion.txt", Encoding.ASCII.GetBytes("{\"version\":"));
		// Truncated JSON reads as "0", the same as a missing file.
		Assert.Equal("0", AssetManager.Instance.ReadPatchDataVersion("Android"));
	}
}
