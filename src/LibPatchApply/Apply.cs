/*
 * Applies a downloaded, compressed patch to a local folder tree, one small step per call. Init
 * sets versions and root, then the caller calls Step repeatedly and acts on the returned StepData:
 * for AsyncDownloadFile it fetches Filename and assigns Data, for PreloadFiles it may prefetch the
 * listed names, and it stops on Done or Error. A header of name/value options comes first, then
 * numbered data files whose unpacked commands change folders, delete or add files, or patch them
 * with Octodiff deltas. Names from commands are checked by MakeFullPath to stay within the local
 * root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Octodiff.Core;
using LibPack;
using UnityEngine;
namespace LibPatchApply
{
    public class Apply
    {
        /// <summary>
        /// What the caller must do next: fetch a file, keep stepping, stop, or optionally prefetch
        /// the names in PreloadFilenames.
        /// </summary>
        public enum StepCmds
        {
            AsyncDownloadFile,
            Working,
            Done,
            Error,
            PreloadFiles
        }

        /// <summary>
        /// One shared object returned by every Step call; the caller reads its command and fields
        /// and hands downloaded bytes back through Data.
        /// </summary>
        public class StepData
        {
            byte[] _data;

            public StepCmds Cmd { get; internal set; }
            public Exception Excep { get; internal set; }
            public string Filename { get; internal set; }                       // if AsyncDownloadFile
            public int CmdCountCur { get; internal set; }                        // if Working
            public int CmdCountMax { get; internal set; }                        // if Working
            public int FileCmdCountCur { get; internal set; }                    // if Working
            public int FileCmdCountMax { get; internal set; }                    // if Working
            public TimeSpan PatTime { get; internal set; }                   // if Done
            public TimeSpan UnpTime { get; internal set; }                   // if Done
            public TimeSpan TotTime { get; internal set; }                   // if Done
            /// <summary>
            /// Set in Init; TotTime is measured from it when the patch ends in Done or Error.
            /// </summary>
            internal DateTime StartTime { get; set; }
            public string[] PreloadFilenames { get; internal set; }
            public byte[] Data                                                 // if Working
            {
                internal get
                {
                    return _data;
                }
                // Assigning downloaded bytes switches Cmd to Working, which is the signal the
                // Await states poll for; the getter is internal, so callers can only hand data in.
                set
                {
                    _data = value;
                    Cmd = StepCmds.Working;
                }
            }
        }

        /// <summary>
        /// Values are the command type bytes in the unpacked data, numbered from 0 in declaration
        /// order, so reordering them changes how patch data is read.
        /// </summary>
        public enum PatchCmds
        {
            DelFile,
            DelFold,
            PatFile,
            AddFold,
            AddFile,
            CngFold
        }

        /// <summary>
        /// The two Await states wait for the caller's Data and then move to the state saved in
        /// _stepStateNew.
        /// </summary>
        private enum StepStates
        {
            DownloadHdr,
            ProcessHdr,
            DownloadDat,
            ProcessDat,
            PatFile2,
            PatFile3,
            AddFile2,
            AddFile3,
            Done,
            Error,
            AwaitAsyncDownload,
            AwaitAsyncDownloadUnpack
        }

        const string DataFileExt = ".zalvatia";
        const string TempFilename = "_P_T_M_P_";

        /// <summary>
        /// Patch data format id placed in every file name built by MakeCdnFilename.
        /// </summary>
        static readonly string LibVersionId = "00";

        public Dictionary<string, int> Options { get { return _opts; } }

        string _projectName;
        string _platformName;
        string _oldVersionId;
        string _newVersionId;
        string _localRootPath;
        string _curDir;
        /// <summary>
        /// Index of the next file to request; 0 is the header and data files follow, rising on each
        /// AsyncDownloadFile call.
        /// </summary>
        int _datFileInd;
        StepData _stepData;
        StepStates _stepState;
        StepStates _stepStateNew;
        /// <summary>
        /// Holds the current unpacked data file; _unpBufPos advances as commands and payload bytes
        /// are consumed, up to _unpBufLen.
        /// </summary>
        byte[] _unpBuf;
        int _unpBufLen;
        int _unpBufPos;
        string _cmdFilename;
        /// <summary>
        /// Payload bytes still owed to the current PatFile or AddFile command, which may run on
        /// into following data files.
        /// </summary>
        int _cmdDataNeeded;
        byte[] _cmdBuf;
        int _cmdBufPos;
        Stream _cmdStream;
        readonly Dictionary<string, int> _opts = new Dictionary<string, int>(16);

        /// <summary>
        /// Must be called before Step; it resets all progress and options, so one instance can be
        /// reused for another patch.
        /// </summary>
        public void Init(string projectName, string platformName, string oldVersionId, string newVersionId, string localRootPath)
        {
            _projectName = projectName;
            _platformName = platformName;
            _oldVersionId = oldVersionId;
            _newVersionId = newVersionId;
            _localRootPath = localRootPath;
            _curDir = string.Empty;
            _datFileInd = 0;
            _stepData = new StepData { StartTime = DateTime.UtcNow };
            _stepState = StepStates.DownloadHdr;
            _opts.Clear();

            // With no old version the patch is a full install, so everything under the root is
            // removed first, keeping the root folder itself.
            if (string.IsNullOrEmpty(oldVersionId))
            {
                DeleteDirContents(string.Empty);
            }
        }

        /// <summary>
        /// E.g. ("mypatchtest", "android", "", "1.2", "00", 3) gives
        /// "mypatchtest/android/---_1.2/00/003.zalvatia". An empty old version becomes one dash per
        /// character of the new version. Indexes of 1000 or more take more than three digits.
        /// </summary>
        public static string MakeCdnFilename(string projectName, string platformName, string oldVersionId, string newVersionId, string patchDataVersionId, int fileInd)
        {
            if (string.IsNullOrEmpty(oldVersionId))
            {
                oldVersionId = "".PadRight(newVersionId.Length, '-');
            }
            return string.Format("{0}/{1}/{2}_{3}/{4}/{5:D3}{6}",
                projectName, // eg "mypatchtest",
                platformName, // eg "android",
                oldVersionId,
                newVersionId,
                patchDataVersionId, // 2 digits
                fileInd, // index for manifest and data files
                DataFileExt);
        }

        /// <summary>
        /// Does one unit of work and returns the shared StepData. In Done or Error no case matches,
        /// so further calls return the same result unchanged. Any exception moves to Error with the
        /// exception stored and a summary logged.
        /// </summary>
        public StepData Step()
        {
            try
            {
                switch (_stepState)
                {
                    case StepStates.DownloadHdr:
                        AsyncDownloadFile(StepStates.ProcessHdr, false);
                        break;

                    case StepStates.ProcessHdr:
                        ProcessHdrFile();
                        // The header file (index 0) has already been downloaded, so only the data files are preloaded
                        int preloadFiles = _opts["NumOutputFiles"] - 1;
                        _stepData.PreloadFilenames = new string[preloadFiles];
                        // E.g. NumOutputFiles 3 gives preload names for indexes 1 and 2.
                        for (int i = 0; i < preloadFiles; i++) {
                            _stepData.PreloadFilenames[i] = MakeCdnFilename(_projectName, _platformName, _oldVersionId, _newVersionId, LibVersionId, i + 1);
                        }

                        _stepData.Cmd = StepCmds.PreloadFiles;
                        _stepState = StepStates.DownloadDat;
                        break;

                    case StepStates.DownloadDat:
                        // E.g. with NumOutputFiles 3 the header used index 0 and data files 1 and
                        // 2, so after both the index is 3 and the patch is done.
                        if (_datFileInd == _opts["NumOutputFiles"])
                        {
                            _stepData.Cmd = StepCmds.Done;
                            _stepData.TotTime = DateTime.UtcNow - _stepData.StartTime;
                            _stepState = StepStates.Done;
                        }
                        else
                        {
                            AsyncDownloadFile(StepStates.ProcessDat);
                        }
                        break;

                    case StepStates.ProcessDat:
                        // Once every command counted for this data file has run, the next file is
                        // requested.
                        if (_stepData.FileCmdCountCur >= _stepData.FileCmdCountMax)
                        {
                            _stepState = StepStates.DownloadDat;
                        }
                        else
                        {
                            //				|----1---|-----2-----|---n--|
                            //				|         |           |      |
                            // commands: [ @type, @length, @folder] = 1 + 2 + n
                            // commands: [ @type, @length, @filename] = 1 + 2 + n
                            // commands: [ @type, @length, @filename, @datalength] = 1 + 2 + n + 4
                            var cmd = (PatchCmds)_unpBuf[_unpBufPos];
                            ++_unpBufPos;
                            ++_stepData.FileCmdCountCur;
                            ++_stepData.CmdCountCur;

                            // The name length is two bytes, low byte first, counted in bytes of
                            // UTF-16 text; e.g. 0x10 0x00 is 16 bytes, 8 characters.
                            var l = (int)_unpBuf[_unpBufPos];
                            ++_unpBufPos;
                            l = l + _unpBuf[_unpBufPos] * 256;
                            ++_unpBufPos;

                            var filename = BytesToString(_unpBuf, _unpBufPos, l);
                            _unpBufPos += l;
                            switch (cmd)
                            {
                                // Later names are made relative to this folder; the folder name
                                // itself is not prefixed, so it is taken from the root.
                                case PatchCmds.CngFold: _curDir = filename; break;
                                case PatchCmds.DelFile:
                                    filename = PrependCurDir(filename);
                                    DeleteFile(filename);
                                    break;
                                case PatchCmds.DelFold:
                                    filename = PrependCurDir(filename);
                                    DeleteDir(filename);
                                    break;
                                case PatchCmds.AddFold:
                                    filename = PrependCurDir(filename);
                                    CreateDir(filename);
                                    break;
                                case PatchCmds.PatFile:
                                    // Delta bytes are gathered whole in memory before patching,
                                    // since they may continue into the next data file.
                                    _cmdFilename = PrependCurDir(filename);
                                    _cmdDataNeeded = ReadInt4();
                                    _cmdBuf = new byte[_cmdDataNeeded];
                                    _cmdBufPos = 0;
                                    _stepState = StepStates.PatFile2;
                                    break;
                                case PatchCmds.AddFile:
                                    filename = PrependCurDir(filename);
                                    _cmdDataNeeded = ReadInt4();
                                    var fullFilename = MakeFullPath(filename);
                                    BuildDirs(fullFilename);
                                    // Added content is streamed straight to disk; the stream stays
                                    // open across steps and possibly across data files until
                                    // AddFile3.
                                    _cmdStream = new FileStream(fullFilename, FileMode.Create, FileAccess.Write, FileShare.Read);
                                    _stepState = StepStates.AddFile2;
                                    break;
                            }
                        }
                        break;

                    case StepStates.PatFile2:
                        {
                            int numBytesToCopy;
                            bool needNextBlock;
                            var numBytesLeft = _unpBufLen - _unpBufPos;
                            // When the payload runs past the end of this unpacked file, the rest
                            // of the buffer is taken and the next data file is requested,
                            // returning to this state and continuing from position 0 of the new
                            // buffer.
                            if (_cmdDataNeeded > numBytesLeft)
                            {
                                numBytesToCopy = numBytesLeft;
                                needNextBlock = true;
                            }
                            else
                            {
                                numBytesToCopy = _cmdDataNeeded;
                                needNextBlock = false;
                                _stepState = StepStates.PatFile3;
                            }
                            Buffer.BlockCopy(_unpBuf, _unpBufPos, _cmdBuf, _cmdBufPos, numBytesToCopy);
                            _unpBufPos += numBytesToCopy;
                            _cmdDataNeeded -= numBytesToCopy;
                            _cmdBufPos += numBytesToCopy;
                            if (needNextBlock)
                            {
                                AsyncDownloadFile(StepStates.PatFile2);
                            }
                        }
                        break;

                    case StepStates.PatFile3:
                        // Runs only once all delta bytes are in _cmdBuf.
                        ApplyPatch(_cmdBuf, _cmdFilename);
                        _stepState = StepStates.ProcessDat;
                        break;

                    case StepStates.AddFile2:
                        {
                            int numBytesToCopy;
                            bool needNextBlock;
                            var numBytesLeft = _unpBufLen - _unpBufPos;
                            if (_cmdDataNeeded > numBytesLeft)
                            {
                                numBytesToCopy = numBytesLeft;
                                needNextBlock = true;
                            }
                            else
                            {
                                numBytesToCopy = _cmdDataNeeded;
                                needNextBlock = false;
                                _stepState = StepStates.AddFile3;
                            }
                            _cmdStream.Write(_unpBuf, _unpBufPos, numBytesToCopy);
                            _unpBufPos += numBytesToCopy;
                            _cmdDataNeeded -= numBytesToCopy;
                            if (needNextBlock)
                            {
                                AsyncDownloadFile(StepStates.AddFile2);
                            }
                        }
                        break;

                    case StepStates.AddFile3:
                        // Flushing and closing finish the added file and release its handle before
                        // the next command runs.
                        _cmdStream.Flush();
                        _cmdStream.Close();
                        _cmdStream = null;
                        _stepState = StepStates.ProcessDat;
                        break;

                    case StepStates.AwaitAsyncDownload:
                        // Until the caller assigns Data, each Step call only waits here.
                        if (_stepData.Cmd == StepCmds.Working)
                        {
                            _stepState = _stepStateNew;
                        }
                        break;

                    case StepStates.AwaitAsyncDownloadUnpack:
                        if (_stepData.Cmd == StepCmds.Working)
                        {
                            _stepData.FileCmdCountCur = 0;
                            // Number of items to unpack is stored in the last 2 bytes of the file data
                            _stepData.FileCmdCountMax = _stepData.Data[_stepData.Data.Length - 2];
                            // Low byte first: e.g. last bytes 0x2C 0x01 give 300 commands.
                            _stepData.FileCmdCountMax |= _stepData.Data[_stepData.Data.Length - 1] << 8;
                            var ts = DateTime.UtcNow;
                            // Decompresses all but the two trailing count bytes into _unpBuf,
                            // sized in ProcessHdrFile from MaxUnpFileLen; a negative result is
                            // treated as failure.
                            var unpBufLen = Utils.Decompress(_stepData.Data, 0, _stepData.Data.Length - 2, ref _unpBuf);
                            _stepData.UnpTime += (DateTime.UtcNow - ts);
                            if (unpBufLen < 0)
                            {
                                throw new Exception("Decompress " + unpBufLen);
                            }
                            // The raw download is dropped once unpacked; Cmd stays Working.
                            _stepData.Data = null;
                            _unpBufLen = unpBufLen;
                            _unpBufPos = 0;
                            _stepState = _stepStateNew;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                _stepData.Cmd = StepCmds.Error;
                _stepData.Excep = e;
                _stepData.TotTime = DateTime.UtcNow - _stepData.StartTime;
                _stepState = StepStates.Error;
                // Logs versions, current folder, commands done and timings so a failed patch can
                // be located.
                Debug.LogError(string.Format("PAT ov:{0} nv:{1} cd:{2} cc:{3} pt:{4} ut:{5} tt:{6} em:{7}", _oldVersionId ?? string.Empty, _newVersionId ?? string.Empty, _curDir ?? string.Empty, _stepData.CmdCountCur, _stepData.PatTime, _stepData.UnpTime, _stepData.TotTime, e.Message ?? string.Empty));
            }
            return _stepData;
        }

        /// <summary>
        /// Names the next numbered file for the caller and parks in an Await state; the header
        /// passes unpack false because it is read as plain text, while data files are decompressed.
        /// </summary>
        void AsyncDownloadFile(StepStates newState, bool unpack = true)
        {
            _stepData.Filename = MakeCdnFilename(_projectName, _platformName, _oldVersionId, _newVersionId, LibVersionId, _datFileInd++);
            _stepData.Cmd = StepCmds.AsyncDownloadFile;
            _stepStateNew = newState;
            _stepState = unpack ? StepStates.AwaitAsyncDownloadUnpack : StepStates.AwaitAsyncDownload;
        }

        /// <summary>
        /// Parses the header text as flat name/value pairs by stripping braces and quotes and
        /// treating colons as commas. E.g. {"NumOutputFiles":3,"MaxUnpFileLen":65536} becomes
        /// NumOutputFiles,3,MaxUnpFileLen,65536. Values that fail to parse become 0.
        /// </summary>
        void ProcessHdrFile()
        {
            _opts.Clear();

            var sb = new StringBuilder(1024);
            sb.Append(BytesToString(_stepData.Data, 0, _stepData.Data.Length));
            sb.Replace("{", string.Empty);
            sb.Replace("}", string.Empty);
            sb.Replace("\"", string.Empty);
            sb.Replace(':', ',');
            var split = sb.ToString().Split(new[] { ',' });

            // split should be [name value name value]
            for (int i = 0; i < split.Length; i += 2)
            {
                var name = split[i];
                int value;
                int.TryParse(split[i + 1], out value);
                _opts[name] = value;
            }

            // These keys must be present; a missing key makes the dictionary indexer throw, which
            // Step turns into Error.
            _stepData.CmdCountMax = _opts["NumOutputCmds"];
            _unpBuf = new byte[_opts["MaxUnpFileLen"]];
        }

        string PrependCurDir(string filename)
        {
            // Joins with '/' whatever the platform; Path.Combine and GetFullPath later resolve it.
            return _curDir == string.Empty ? filename : $"{_curDir}/{filename}";
        }

        /// <summary>
        /// Writes the result to a temp file because the base file is still being read; the using
        /// block closes all three streams before the temp file replaces the original. Hash checking
        /// is turned off.
        /// </summary>
        void ApplyPatch(byte[] deltaFileData, string filename)
        {
            var deltaApplier = new DeltaApplier { SkipHashCheck = true };
            var ts = DateTime.UtcNow;
            using (var baseFileStream = OpenFileForRead(filename))
            using (var deltaStream = new MemoryStream(deltaFileData))
            using (var resultingFileStream = CreateTempFileForReadWrite())
                deltaApplier.Apply(baseFileStream, new BinaryDeltaReader(deltaStream, null), resultingFileStream);
            _stepData.PatTime += (DateTime.UtcNow - ts);
            RenameTempFile(filename);
        }

        /// <summary>
        /// Reads four bytes low byte first; e.g. 0x00 0x10 0x00 0x00 gives 4096.
        /// </summary>
        int ReadInt4()
        {
            var value = (int)_unpBuf[_unpBufPos];
            ++_unpBufPos;
            value = value + _unpBuf[_unpBufPos] * 256;
            ++_unpBufPos;
            value = value + _unpBuf[_unpBufPos] * 65536;
            ++_unpBufPos;
            value = value + _unpBuf[_unpBufPos] * 16777216;
            ++_unpBufPos;
            return value;
        }

        /// <summary>
        /// Copies raw bytes into chars two at a time in machine byte order, so the data is read as
        /// UTF-16; len counts bytes, giving len/2 characters.
        /// </summary>
        static string BytesToString(byte[] bytes, int ind, int len)
        {
            var chars = new char[len / 2];
            Buffer.BlockCopy(bytes, ind, chars, 0, len);
            return new string(chars);
        }

        /// <summary>
        /// Creates every missing parent folder of the file.
        /// </summary>
        static void BuildDirs(string filename)
        {
            var fi = new FileInfo(filename);
            if (fi.Directory != null)
            {
                fi.Directory.Create();
            }
        }

        /// <summary>
        /// Combines the name with the root, then compares resolved absolute forms and throws if the
        /// result is neither the root nor inside it; e.g. root data with name ../x resolves outside
        /// and throws. An absolute name replaces the root in Path.Combine and is caught the same
        /// way. The unresolved combined path is returned.
        /// </summary>
        string MakeFullPath(string name)
        {
            var fullName = Path.Combine(_localRootPath, name);
            var rootFull = Path.GetFullPath(string.IsNullOrEmpty(_localRootPath) ? "." : _localRootPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var full = Path.GetFullPath(fullName)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Trailing separators were trimmed above and one is added back here, so a sibling such
            // as data2 does not pass as inside data.
            if (full != rootFull && !full.StartsWith(rootFull + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new Exception("Path outside local root: " + name);
            }
            return fullName;
        }

        void CreateDir(string dirname)
        {
            var fullName = MakeFullPath(dirname);
            Directory.CreateDirectory(fullName);
        }

        void DeleteDir(string dirname)
        {
            var fullName = MakeFullPath(dirname);
            if (Directory.Exists(fullName))
                Directory.Delete(fullName, true);
        }

        /// <summary>
        /// Empties the folder but keeps it: files first, then each subfolder recursively.
        /// </summary>
        void DeleteDirContents(string dirname)
        {
            var fullName = MakeFullPath(dirname);
            var di = new DirectoryInfo(fullName);
            if (di.Exists)
            {
                foreach (var fi in di.GetFiles())
                {
                    if (!fi.Exists) continue;
                    fi.Delete();
                }
                foreach (var fi in di.GetDirectories())
                {
                    if (!fi.Exists) continue;
                    fi.Delete(true);
                }
            }
        }

        void DeleteFile(string filename)
        {
            var fullFilename = MakeFullPath(filename);
            File.Delete(fullFilename);
        }

        FileStream OpenFileForRead(string filename)
        {
            var fullFilename = MakeFullPath(filename);
            return File.OpenRead(fullFilename);
        }

        /// <summary>
        /// The temp file has one fixed name directly under the root; File.Create overwrites any
        /// leftover copy.
        /// </summary>
        FileStream CreateTempFileForReadWrite()
        {
            var fullFilename = Path.Combine(_localRootPath, TempFilename);
            BuildDirs(fullFilename);
            return File.Create(fullFilename);
        }

        /// <summary>
        /// Deleting first lets File.Move succeed, since it does not overwrite an existing target.
        /// </summary>
        void RenameTempFile(string filename)
        {
            var fullFilename = MakeFullPath(filename);
            File.Delete(fullFilename);
            var tempFullFilename = Path.Combine(_localRootPath, TempFilename);
            File.Move(tempFullFilename, fullFilename);
        }
    }
}
