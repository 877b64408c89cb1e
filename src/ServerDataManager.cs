/*
 * Runs the client's encrypted request and response traffic with a game server, caches server data
 * files on disk, and stores the profile identity file, all from one Unity singleton. Callers queue
 * requests with AddMessage or AddMessageQuick. Each frame, Update starts a connectivity probe when
 * one is due, sends the head of the queue only if no request is outstanding, then dispatches
 * received responses. Outgoing JSON gets its nonce and retry patched in, is AES-encrypted with
 * d3/d4 and signed with HMAC-MD5 keyed by d0; a MetaResponse reverses this and throws on any
 * mismatch. iRequestURL is the shared in-flight marker: SendRequest sets it, and
 * HandleReceivedMessages or RetryLastRequest clears it. SetServer and Initialise must run before
 * any traffic, file loading or identity file use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

public class ServerDataManager : MonoSingletonAuto<ServerDataManager>
{
    /// <summary>
    /// Size of the HMAC-MD5 trailer at the end of every response; DoItToIt also uses it as the
    /// number of table bytes mixed into each key byte.
    /// </summary>
    private const int hashLength = 16;

    /// <summary>
    /// SetServer stores the chosen value, but the URL and file suffix it sets do not depend on it.
    /// </summary>
    public enum MetaServers
    {
        None,
        GAELocalTesting,
        GAEInternalDevelopment,
        GAEExternalDemo,
        GAEExternalQA,
        GAEExternalProduction,
        GAEExternalStaging
    }

    public MetaServers metaServer;
    /// <summary>
    /// Base URL; SendRequest appends the request type as a path segment, followed by a slash.
    /// </summary>
    private string serverURL;
    /// <summary>
    /// Suffix inside the identity file name built in SetServer.
    /// </summary>
    public string uIDFileExt { get; private set; }

    /// <summary>
    /// ServerErrorFatal treats every value except None and GracefulFail as blocking further sends.
    /// </summary>
    public enum ServerErrorType
    {
        None,
        NetworkError,
        ServerRefused,
        TimeOut,
        UserCancel,
        MultipleActiveLogIns,
        ForcedUpdate,
        MalformedData,
        ServerMaintenance,
        KickedFromCartel,
        DataUpdate,
        ProfileError4,
        ProfileError5,
        ProfileError7,
        AppStoreError,
        ChatRoomDeleted,
        ProfileBlocked,
        DeviceUnsupported,
        NoConnection,
        Portal,
        GracefulFail,
        BeingAttacked
    }

    /// <summary>
    /// Receives true when the request failed or its response held an error.
    /// </summary>
    public delegate void ServerResponseDel(bool Error);

    /// <summary>
    /// Called once for each ResponseGeneric line of a response.
    /// </summary>
    public delegate void ProfileResponseDel(LitJson.JsonData dataLine);

    /// <summary>
    /// iSendRequest invokes this without a null check, so it must be registered through
    /// RegisterNetworkErrorDel before a send can fail.
    /// </summary>
    public delegate void ServerResponseNetworkError(ServerErrorType errorType);

    public delegate void ServerResponseDataFile(string data);

    /// <summary>
    /// cardMessage is JSON serialized at enqueue time with placeholder nonce and retry values;
    /// quick decides the nonce adjustment after the reply; retry counts reinserts and is written
    /// into the resent text by PatchNonce.
    /// </summary>
    public class MetaRequest
    {
        public string cardMessage;
        public string type;
        public bool quick;
        public ServerResponseDel handler;
        public ProfileResponseDel handler2;
        public int retry;

        public MetaRequest(string type, string message, bool quick, ServerResponseDel del, ProfileResponseDel del2)
        {
            retry = 0;
            cardMessage = message;
            this.type = type;
            this.quick = quick;
            handler = del;
            handler2 = del2;
        }
    }

    /// <summary>
    /// Construction does the whole receive pipeline, and any exception it throws makes AddResponse
    /// return false.
    /// </summary>
    public class MetaResponse
    {
        public byte[] responseMessage;
        public bool quick;
        public ServerResponseDel handler;
        public ProfileResponseDel handler2;
        public LitJson.JsonData data;

        public MetaResponse(byte[] responseMessage, bool quick, ServerResponseDel del, ProfileResponseDel del2)
        {
            // The wire layout is the encrypted body followed by a 16-byte HMAC; a 100-byte
            // response gives an 84-byte body and a hash taken from bytes 84 to 99.
            byte[] respBytes = responseMessage;

            // A response of 1 to 15 bytes gives a negative body length, so the array allocation
            // below throws as well.
            if (respBytes == null || respBytes.Length == 0)
            {
                throw new Exception("No data in response");
            }

            string structStr = String.Empty;
            byte[] hashBytes = new byte[hashLength];
            byte[] messageBytes = new byte[respBytes.Length - hashLength];

            Array.Copy(respBytes, respBytes.Length - hashLength, hashBytes, 0, hashLength);
            Array.Copy(respBytes, 0, messageBytes, 0, messageBytes.Length);

            // The HMAC is checked over the still-encrypted body, before any decryption is
            // attempted.
            if (!MonoSingletonAuto<ServerDataManager>.Instance.TestD0(messageBytes, hashBytes))
            {
                throw new Exception("Bad response");
            }

            // Decrypts with the traffic key d3/d4, LZ4-unpacks and ASCII-decodes, then parses the
            // result; HandleAMessage later indexes it as a list of lines, each with a "CID" field.
            byte[] dst = ServerDataManager.DecryptAes(messageBytes, MonoSingletonAuto<ServerDataManager>.Instance.d3,
                MonoSingletonAuto<ServerDataManager>.Instance.d4);

            structStr = ServerDataManager.DecompressToSting(dst);
            data = LitJson.JsonMapper.ToObject(structStr);

            int dataCount = data.Count;
            if (dataCount < 0)
            {
                throw new Exception("No data in response");
            }

            // Keeps the raw received bytes, hash included.
            this.responseMessage = responseMessage;
            this.quick = quick;
            this.handler = del;
            this.handler2 = del2;
        }
    }

    /// <summary>
    /// Used in two roles: an entry from the server's hash list (name and hash), or a requested file
    /// whose constructor immediately loads the local cached copy and its hash.
    /// </summary>
    public class ServerDataFile
    {
        public string fileName;
        public string hash;
        public byte[] loadedData;
        public ServerResponseDataFile del;

        public ServerDataFile(string fileName, string hash)
        {
            this.fileName = fileName;
            this.hash = hash;
        }

        public ServerDataFile(string fileName, ServerResponseDataFile del)
        {
            this.fileName = fileName;
            this.del = del;
            // Decrypts the cached copy synchronously; a missing or unreadable file leaves the hash
            // empty, so it can never match a server hash.
            MonoSingletonAuto<ServerDataManager>.Instance.LoadDataFile(fileName, out hash, out loadedData);
        }
    }

    /// <summary>
    /// Requests are served first in, first out; failed ones go back to the front. Access is guarded
    /// by lock.
    /// </summary>
    private List<MetaRequest> requestQueue;
    private List<MetaResponse> responseQueue;
    /// <summary>
    /// Pending file requests, processed one per DrainRequestedDataFiles call; it is null until
    /// ClearRequestedDataFiles or RequestDataFileHashes creates it.
    /// </summary>
    private List<ServerDataFile> dataFileQueue;
    /// <summary>
    /// Name and hash pairs from the latest DataFilesHashes response; DrainRequestedDataFiles needs
    /// it set.
    /// </summary>
    private List<ServerDataFile> serverHashes;
    /// <summary>
    /// Progress counters: requested grows in RequestDataFile, loaded grows as each file callback is
    /// about to run.
    /// </summary>
    private int requestedDataFiles;
    private int loadedDataFiles;
    public int dataFileStage;
    private ServerErrorType serverErrorType = ServerErrorType.None;
    private string serverErrorMessage = String.Empty;
    /// <summary>
    /// Its ASCII bytes are the mixing table for DoItToIt, so changing any character changes every
    /// derived key, and previously saved files and server traffic would no longer decrypt or
    /// verify.
    /// </summary>
    private string bankMessage =
        "Your Hero is only as strong as his Buff Items. You have a chance to win the most powerful Hero Buff cards. With them your Squad will do more damage and survive longer in even the toughest battles. Your chance to win General cards, the most powerful Squad members! Rank them up forever and collect an unstoppable collection of General buffs which make them the most powerful Squad members on the battlefield.";

    /// <summary>
    /// The send counter is written into each outgoing message; HandleAMessage, RetryLastRequest and
    /// IgnoreNonce move the counters back after some replies.
    /// </summary>
    private int sndMsgNonce;
    private int recMsgNonce;
    private Dictionary<string, ServerErrorType> ErrorStringToType;

    private string uIDPath;
    /// <summary>
    /// d0 is the 16-byte HMAC key, d1/d2 the AES key and IV for cached files, and d3/d4 the AES key
    /// and IV for server traffic.
    /// </summary>
    private byte[] d0;
    private byte[] d1;
    private byte[] d2;
    private byte[] d3;
    private byte[] d4;
    /// <summary>
    /// Static timing totals, so they add up across every Base85 call in the process.
    /// </summary>
    private static TimeSpan base85EncTime;
    private static TimeSpan base85DecTime;
    private static int base85EncCount;
    private static int base85DecCount;
    /// <summary>
    /// A non-empty URL means a request is in flight. iRequestData is the POST body, or null when
    /// the request is a GET with everything in the query.
    /// </summary>
    private string iRequestURL = String.Empty;
    private byte[] iRequestData = null;

    public ServerResponseNetworkError networkErrorDel;

    /// <summary>
    /// Undefined blocks sending; Unreachable and Wrong make iSendRequest put the request back and
    /// report an error.
    /// </summary>
    public enum MetaConnectivity { Undefined, Unreachable, Wrong, OK }

    public MetaConnectivity metaConnectivity;
    /// <summary>
    /// UTC time the last probe started; RetryConnectivity backdates it to force an early probe.
    /// </summary>
    DateTime testConnectivityTimer;

    public void ClearFileCounters()
    {
        requestedDataFiles = 0;
        loadedDataFiles = 0;
        dataFileStage = 0;
    }

    public int RequestedDataFiles()
    {
        return requestedDataFiles;
    }

    public int LoadedDataFiles()
    {
        return loadedDataFiles;
    }

    public int DataFileStage()
    {
        return dataFileStage;
    }

    /// <summary>
    /// Must be called, directly or through RequestDataFileHashes, before RequestDataFile, because
    /// the queue starts null.
    /// </summary>
    public void ClearRequestedDataFiles()
    {
        dataFileQueue = new List<ServerDataFile>();
    }

    /// <summary>
    /// Building the ServerDataFile reads and decrypts the cached copy on this call, before any
    /// server exchange.
    /// </summary>
    public void RequestDataFile(string fileName, ServerResponseDataFile del)
    {
        dataFileQueue.Add(new ServerDataFile(fileName, del));
        requestedDataFiles++;
    }

    /// <summary>
    /// Clears the pending file queue first, so file requests must be added after this call and not
    /// before.
    /// </summary>
    public void RequestDataFileHashes(ServerResponseDel del)
    {
        ClearRequestedDataFiles();

        AddMessage("DataFilesHashes",
            new CardMessageEmpty(),
            del, delegate(LitJson.JsonData dataLine)
            {
                CardMessageResponseGeneric cardMessage = LitJson.JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
                serverHashes = new List<ServerDataFile>();
                // Strs alternates name and hash; ["a","h1","b","h2"] yields two entries. An
                // odd-length array throws on the last pair, and HandleAMessage reports that as
                // MalformedData.
                for (int i = 0; i < cardMessage.Strs.Length;)
                {
                    serverHashes.Add(new ServerDataFile(cardMessage.Strs[i], cardMessage.Strs[i + 1]));
                    i += 2;
                }
            });
    }

    /// <summary>
    /// Exact, case-sensitive name match; the first match wins, and null comes back when nothing
    /// matches.
    /// </summary>
    private ServerDataFile FindDataFileServer(string name)
    {
        foreach (ServerDataFile df in serverHashes)
        {
            if (df.fileName == name)
            {
                return df;
            }
        }
        return null;
    }

    /// <summary>
    /// Decodes the bytes as UTF-8 through a pinned pointer, which needs unsafe code enabled in the
    /// build.
    /// </summary>
    private unsafe string ConvertBytesToString(byte[] fileBytes)
    {
        string result;
        fixed ( byte* pByte = fileBytes ) { result = new string( ( sbyte* )pByte, 0, fileBytes.Length, System.Text.Encoding.UTF8 ); }
        return result;
    }

    /// <summary>
    /// Handles one queued file per call and returns false only when the queue is empty, so callers
    /// call it until it returns false. A cached copy whose MD5 equals the server hash is unpacked
    /// here, with both callbacks invoked at once. Otherwise a quick DataFileRequest is queued, and
    /// del then runs later as that request's handler.
    /// </summary>
    public bool DrainRequestedDataFiles(ServerResponseDel del)
    {
        if (dataFileQueue.Count == 0)
        {
            return false;
        }

        ServerDataFile serverFileTemp = dataFileQueue[0];
        dataFileQueue.RemoveAt(0);

        //see if we are requesting a serverside file
        ServerDataFile serverFile = FindDataFileServer(serverFileTemp.fileName);
        // The server hash is compared against the MD5 of the decrypted cached bytes, which are the
        // LZ4-packed data SaveDataFile wrote.
        if (serverFile != null && serverFile.hash == serverFileTemp.hash)
        {
            try
            {
                var t = new ZALVATIA.Utils.DebugTimeSpan("[SDATA] (cached) UNPACK " + serverFileTemp.fileName);

                var bytesSrc = serverFileTemp.loadedData;
                byte[] bytesDst = null;

                ZALVATIA.LZ4Ash.Unpack(ref bytesSrc, ref bytesDst);
                // Dropping references to each large buffer as soon as it is consumed lets them be
                // collected before the next stage allocates.
                serverFileTemp.loadedData = null;
                bytesSrc = null;
                t.Log();

                var t2 = new ZALVATIA.Utils.DebugTimeSpan("[SDATA] (cached) CONVERT " + serverFileTemp.fileName);
                var fileString = ConvertBytesToString(bytesDst);
                bytesDst = null;
                t2.Log();                

                var t3 = new ZALVATIA.Utils.DebugTimeSpan("[SDATA] (cached) DESERIALIZE " + serverFileTemp.fileName);
                loadedDataFiles++;
                // The file's own callback runs before the batch callback, so del(false) sees the
                // file already loaded.
                serverFileTemp.del(fileString);
                del(false);
                t3.Log();
            }
            catch (Exception e)
            {
                // MalformedData counts as fatal, so sending stops until the error is cleared.
                SetServerError(ServerErrorType.MalformedData, e.ToString());
                del(true);
            }
        }
        else
        {
            //not found...get it from the server
            AddMessageQuick("DataFileRequest",
                new CardMessageMulti(serverFileTemp.fileName),
                del, delegate(LitJson.JsonData dataLine)
                {
                    //on the new file, will be working with all three sizes: string/raw/lz4
                    var t = new ZALVATIA.Utils.DebugTimeSpan("[SDATA] (new) " + serverFileTemp.fileName);
                    serverFileTemp.loadedData = null;

                    recMsgNonce++;
                    CardMessageResponseGeneric cardMessage = LitJson.JsonMapper.ToObject<CardMessageResponseGeneric>(dataLine.ToJson());
                    // Strs[1] holds Base85 text of the LZ4-packed file.
                    var jsonString = cardMessage.Strs[1];
                    var bytes = Base85Decode(jsonString);
                    jsonString = null;
					cardMessage = null;

                    // Saves the packed bytes before unpacking, so in a later session the MD5 of
                    // the decrypted cache is computed over the same bytes the server hash
                    // describes.
                    SaveDataFile(serverFileTemp.fileName, bytes);
                    byte[] bytes2 = null;
                    ZALVATIA.LZ4Ash.Unpack(ref bytes, ref bytes2);
                    bytes = null;
                    var fileString = ConvertBytesToString(bytes2);
                    bytes2 = null;

                    loadedDataFiles++;
                    serverFileTemp.del(fileString);

                    t.Log();
                });
        }

        return true;
    }

    /// <summary>
    /// Overwrites any earlier copy; the file holds the data AES-encrypted with d1/d2.
    /// </summary>
    private void SaveDataFile(string fileName, byte[] data)
    {
        var persistentFileName = Application.persistentDataPath + "/" + fileName;
        System.IO.File.WriteAllBytes(persistentFileName, EncryptAes(data, d1, d2));
    }

    /// <summary>
    /// Any failure, including a missing file or a decryption error, ends up as null data and an
    /// empty hash and is not reported.
    /// </summary>
    private void LoadDataFile(string fileName, out string hash, out byte[] loadedData)
    {
        var persistentFileName = Application.persistentDataPath + "/" + fileName;

        try
        {
            var t = new ZALVATIA.Utils.DebugTimeSpan("[SDATA] : DecryptAes : " + fileName);
            loadedData = DecryptAes(System.IO.File.ReadAllBytes(persistentFileName), d1, d2);
            t.Log();

            var t2 = new ZALVATIA.Utils.DebugTimeSpan("[SDATA] : MD5 : " + fileName);
            // 32 lowercase hex characters.
            hash = GetD5(loadedData);
            t2.Log();
        }
        catch (Exception)
        {
            //if data can't be read...do nothing
            loadedData = null;
            hash = String.Empty;
        }
    }

    /// <summary>
    /// Returns null when the input, key or IV is null or empty. RijndaelManaged with its default
    /// 128-bit block and a 32-byte key is AES-256 in its default CBC mode, and ANSI X.923 padding
    /// rounds the output up to a multiple of 16, so 100 bytes encrypt to 112.
    /// </summary>
    public static byte[] EncryptAes(byte[] src, byte[] Key, byte[] IV)
    {
        if (src == null || src.Length <= 0) { return null; }
        if (Key == null || Key.Length <= 0) { return null; }
        if (IV == null || IV.Length <= 0) { return null; }

        byte[] encrypted;

        using (var rj = new RijndaelManaged())
        {
            rj.Key = Key;
            rj.IV = IV;
            rj.Padding = PaddingMode.ANSIX923;
            ICryptoTransform encryptor = rj.CreateEncryptor(rj.Key, rj.IV);

            using (var msEncrypt = new MemoryStream())
            {
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    using (var writer = new BinaryWriter(csEncrypt))
                    {
                        writer.Write(src);
                    }
                    // Runs after the writer's using block has closed the crypto stream and flushed
                    // the final padded block; reading earlier would miss that block.
                    encrypted = msEncrypt.ToArray();
                }
            }
        }

        return encrypted;
    }

    /// <summary>
    /// Returns null for null or empty arguments. A wrong key, wrong IV or bad padding throws a
    /// CryptographicException; LoadDataFile catches it, and MetaResponse lets it propagate so
    /// AddResponse returns false.
    /// </summary>
    public static byte[] DecryptAes(byte[] src, byte[] Key, byte[] IV)
    {
        if (src == null || src.Length <= 0) { return null; }
        if (Key == null || Key.Length <= 0) { return null; }
        if (IV == null || IV.Length <= 0) { return null; }

        byte[] decrypted = null;

        using (var rj = new RijndaelManaged())
        {
            rj.Key = Key;
            rj.IV = IV;
            rj.Padding = PaddingMode.ANSIX923;
            ICryptoTransform decryptor = rj.CreateDecryptor(rj.Key, rj.IV);

            using (var msDecrypt = new MemoryStream(src))
            {
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (var reader = new BinaryReader(csDecrypt))
                    {
                        decrypted = ReadAllBytes(reader);
                    }
                }
            }
        }

        return decrypted;
    }

    /// <summary>
    /// Recreates both queues, so requests queued before this call are dropped. RetryConnectivity
    /// marks connectivity unknown with the timer backdated, so the next Update starts a probe, and
    /// the keys are derived before anything can be sent.
    /// </summary>
    public void Initialise()
    {
        this.requestQueue = new List<MetaRequest>();
        this.responseQueue = new List<MetaResponse>();
        this.iRequestURL = String.Empty;

        RetryConnectivity();

        MonoSingletonAuto<ServerDataManager>.Instance.CreateD0();
        MonoSingletonAuto<ServerDataManager>.Instance.CreateD1D2();
        MonoSingletonAuto<ServerDataManager>.Instance.CreateD3D4();
        BuildErrorMaps();
        ClearServerError();
    }

    /// <summary>
    /// Order per frame: start a probe if one is due, send at most one request, then dispatch every
    /// response that has arrived.
    /// </summary>
    public void Update()
    {
        TestConnectivity();

        if (SafeToSend())
        {
            SendMessageQueue();
        }

        HandleReceivedMessages();
    }

    /// <summary>
    /// All three must hold: nothing in flight, no fatal error, and a connectivity result (of any
    /// kind) already known.
    /// </summary>
    private bool SafeToSend()
    {
        if (!LastRequestCleared()) { return false; }
        if (ServerErrorFatal()) { return false; }
        if (metaConnectivity == MetaConnectivity.Undefined) { return false; }

        return true;
    }

    /// <summary>
    /// Sends at most one request per call, and SafeToSend only allows a call when nothing is in
    /// flight, so requests are strictly sequential.
    /// </summary>
    private void SendMessageQueue()
    {
        lock (requestQueue)
        {
            if (requestQueue.Count > 0)
            {
                MetaRequest cr = requestQueue[0];
                requestQueue.RemoveAt(0);
                SendRequest(cr);
            }
        }
    }

    /// <summary>
    /// An in-flight request counts as one more.
    /// </summary>
    public int RequestsInQueue()
    {
        int q = 0;

        lock (requestQueue)
        {
            q = requestQueue.Count();
        }

        if (!LastRequestCleared())
        {
            q++;
        }

        return q;
    }

    public int DebugQueueSize()
    {
        return requestQueue.Count();
    }

    /// <summary>
    /// The argument is only stored; the URL comes from the GAME_SERVER_URL environment variable or
    /// a fixed default, and the file suffix is constant.
    /// </summary>
    public void SetServer(MetaServers s)
    {
        metaServer = s;
        uIDFileExt = String.Empty;

        serverURL = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "https://game-ttb.example/";
        uIDFileExt = "ExternalProduction5";

        uIDPath = Application.persistentDataPath + "/TTB_" + uIDFileExt + "_UID.json";
    }

    /// <summary>
    /// Reads a JSON object with "u" and "s"; a missing file or any read or parse failure yields two
    /// empty IDs.
    /// </summary>
    public void LoadUID(out MetaID outUID, out MetaID outSecret)
    {
        try
        {
            if (System.IO.File.Exists(uIDPath))
            {
                string myString = System.IO.File.ReadAllText(uIDPath);
                LitJson.JsonData reader = LitJson.JsonMapper.ToObject(myString);

                outUID = (MetaID)(string)reader["u"];
                outSecret = (MetaID)(string)reader["s"];
                return;
            }
        }
        catch (Exception)
        {
        }

        outUID = (MetaID)(String.Empty);
        outSecret = (MetaID)(String.Empty);
    }

    public void SaveUID(MetaID profileID, MetaID profileSecret)
    {
        // The values go into the JSON text unescaped, so LoadUID can read them back only if
        // neither contains a quote or backslash.
        string myString = String.Format("{{\"u\":\"{0}\",\"s\":\"{1}\"}}", profileID, profileSecret);
        System.IO.File.WriteAllText(uIDPath, myString);
    }

    /// <summary>
    /// True only when the file existed and was deleted; any exception is swallowed and gives false.
    /// </summary>
    public bool DeleteUIDFile()
    {
        bool reval = false;
        try
        {
            if (System.IO.File.Exists(uIDPath))
            {
                System.IO.File.Delete(uIDPath);
                reval = true;
            }
        }
        catch (Exception)
        {
        }

        return reval;
    }

    /// <summary>
    /// Overwrites any earlier backup; a failure is swallowed silently.
    /// </summary>
    public void BackupUIDFile()
    {
        try
        {
            if (System.IO.File.Exists(uIDPath))
            {
                string myString = System.IO.File.ReadAllText(uIDPath);
                string backupPath = uIDPath + ".bak";
                System.IO.File.WriteAllText(backupPath, myString);
            }
        }
        catch (Exception)
        {
        }
    }

    public bool HasBackupUIDFile()
    {
        bool reval = false;
        string backupPath = uIDPath + ".bak";
        try
        {
            reval = System.IO.File.Exists(backupPath);
        }
        catch (Exception)
        {
        }

        return reval;
    }

    /// <summary>
    /// Overwrites the current identity file with the backup's text; true only when the backup
    /// existed and the copy succeeded.
    /// </summary>
    public bool RestoreUIDFile()
    {
        bool reval = false;
        try
        {
            string backupPath = uIDPath + ".bak";
            if (System.IO.File.Exists(backupPath))
            {
                string myString = System.IO.File.ReadAllText(backupPath);
                System.IO.File.WriteAllText(uIDPath, myString);
                reval = true;
            }
        }
        catch (Exception)
        {
        }

        return reval;
    }

    /// <summary>
    /// Local cache key (32 bytes) and IV (16 bytes). The derivation is deterministic, so the same
    /// values come back every run and files saved in one session decrypt in the next.
    /// </summary>
    public void CreateD1D2()
    {
        d1 = new byte[32];
        d2 = new byte[16];

        DoItToIt(d1);
        DoItToIt(d2);
    }

    public void CreateD3D4()
    {
        //AES here, these will be used to encode/decode traffic to/from the server
        //256bit(32 bytes) key + 128bit(16 bytes) IV
        d3 = new byte[32];
        d4 = new byte[16];

        DoItToIt(d3);
        DoItToIt(d4);
    }

    //D0 bits
    public void CreateD0()
    {
        d0 = new byte[16];

        DoItToIt(d0);
    }

    /// <summary>
    /// For each index i, XORs the current byte with 16 consecutive table bytes starting at offset
    /// (byte value + i); at i = 3 with a starting byte of 0 that is table entries 3 through 18. The
    /// &amp; 0xff wrap means only the first 256 table bytes are ever read, so bankMessage must be
    /// at least 256 ASCII bytes long.
    /// </summary>
    private void DoItToIt(byte[] id0)
    {
        byte[] idBanMap = System.Text.Encoding.ASCII.GetBytes(bankMessage);

        for (int i = 0; i < id0.Length; i++)
        {
            int random = id0[i];
            for (int j = random + i; j < random + i + hashLength; j++)
            {
                id0[i] ^= idBanMap[j & 0xff];
            }
        }
    }

    /// <summary>
    /// A new HMACMD5 keyed with d0 per call, giving a 16-byte tag.
    /// </summary>
    public byte[] CalculateD0(byte[] input)
    {
        return new HMACMD5(d0).ComputeHash(input);
    }

    /// <summary>
    /// SequenceEqual also returns false when the lengths differ.
    /// </summary>
    public bool TestD0(byte[] input, byte[] ed0)
    {
        var input0 = CalculateD0(input);
        return input0.SequenceEqual(ed0);
    }

    static string GetD5(byte[] bytes)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hashBytes = md5.ComputeHash(bytes);

            // Convert the byte array to hexadecimal string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb.Append(hashBytes[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// ASCII encoding turns non-ASCII characters into '?' before hashing.
    /// </summary>
    public static string GetD5(string inputString)
    {
        return GetD5(System.Text.Encoding.ASCII.GetBytes(inputString));
    }

    public static void DumpBase85Time()
    {
        Debug.LogError("ENC TIME = " + base85EncTime + ", ENC COUNT = " + base85EncCount);
        Debug.LogError("DEC TIME = " + base85DecTime + ", DEC COUNT = " + base85DecCount);
    }

    /// <summary>
    /// Asks for the output length first so the buffer is allocated once, then adds the elapsed time
    /// and count to the static totals.
    /// </summary>
    public static string Base85Encode(byte[] inputBytes)
    {
        DateTime start = DateTime.UtcNow;
        var eParams = ZALVATIA.Base85V2.GetEncodeLen( inputBytes );
        var outBuffer = new byte[eParams.DstLen];
        ZALVATIA.Base85V2.Encode( inputBytes, outBuffer, eParams );
        var body = System.Text.Encoding.ASCII.GetString( outBuffer, 0, outBuffer.Length );
        base85EncTime += DateTime.UtcNow - start;
        base85EncCount++;
        return body;
    }

    public static byte[] Base85Decode(string inputString)
    {
        DateTime start = DateTime.UtcNow;
        var dParams = ZALVATIA.Base85V2.GetDecodeLen( inputString );
        var outBuffer = new byte[dParams.DstLen];
        ZALVATIA.Base85V2.Decode( inputString, outBuffer, dParams );
        base85DecTime += DateTime.UtcNow - start;
        base85DecCount++;
        return outBuffer;
    }

    /// <summary>
    /// LZ4-packs through the pack/unpack helper; the string overload encodes as ASCII first.
    /// </summary>
    public static byte[] Compress(byte[] input)
    {
        byte[] compressed = null;

        ZALVATIA.LZ4Ash.Pack(ref input, ref compressed);
        return compressed;
    }

    public static byte[] Compress(string inputStr)
    {
        return Compress(System.Text.Encoding.ASCII.GetBytes(inputStr));
    }

    static byte[] Decompress(byte[] input)
    {
        byte[] decompressed = null;
        ZALVATIA.LZ4Ash.Unpack(ref input, ref decompressed);
        return decompressed;
    }

    /// <summary>
    /// Decodes as ASCII, so bytes above 127 become '?'.
    /// </summary>
    public static string DecompressToSting(byte[] input)
    {
        var d = Decompress(input);
        string stringData = System.Text.Encoding.ASCII.GetString(d, 0, Decompress(input).Length);

        return stringData;
    }

    public void RegisterNetworkErrorDel(ServerResponseNetworkError del)
    {
        networkErrorDel = del;
    }

    /// <summary>
    /// Timeout in seconds: 70 for PurchaseValidateApple, 30 for every other type.
    /// </summary>
    private double RequestTimeout(MetaRequest iMetaRequest)
    {
        switch (iMetaRequest.type)
        {
            case "PurchaseValidateApple":
                return 70.0;

            default:
                return 30.0;
        }
    }

    /// <summary>
    /// Puts the request back at the front so it is retried before anything queued after it, and
    /// increments retry so PatchNonce writes the new count.
    /// </summary>
    private void ReinsertRequest(MetaRequest iMetaRequest)
    {
        lock (requestQueue)
        {
            iMetaRequest.retry++;
            requestQueue.Insert(0, iMetaRequest);
        }
    }

    public bool ServerErrorFatal()
    {
        if (serverErrorType == ServerErrorType.None) { return false; }
        if (serverErrorType == ServerErrorType.GracefulFail) { return false; }

        return true;
    }

    /// <summary>
    /// Coroutine for one send. Early exits and failures reinsert the request and call
    /// networkErrorDel; they leave iRequestURL set, so nothing else is sent until RetryLastRequest
    /// clears it.
    /// </summary>
    private IEnumerator iSendRequest(MetaRequest iMetaRequest)
    {
        byte[] responseMessage = null;

        if (ServerErrorFatal())
        {
            ReinsertRequest(iMetaRequest);
        }
        else
        {
            if (metaConnectivity == MetaConnectivity.Unreachable)
            {
                ReinsertRequest(iMetaRequest);
                networkErrorDel(ServerErrorType.NoConnection);
                yield break;
            }

            if (metaConnectivity == MetaConnectivity.Wrong)
            {
                ReinsertRequest(iMetaRequest);
                networkErrorDel(ServerErrorType.Portal);
                yield break;
            }

            WWW www;
            // Small requests travel in the query as a GET; larger ones POST a form field "HB"
            // holding the hash followed by the ciphertext.
            if (iRequestData == null)
            {
                www = new WWW(iRequestURL);
            }
            else
            {
                WWWForm wform = new WWWForm();
                wform.AddBinaryData("HB", iRequestData);
                www = new WWW(iRequestURL, wform);
            }

            DateTime nowDT = DateTime.Now;
            double timeout = RequestTimeout(iMetaRequest);

            // Polls once per frame until done or the timeout passes; the download itself is not
            // aborted on timeout.
            while (!www.isDone)
            {
                if (DateTime.Now.Subtract(nowDT).TotalSeconds > timeout)
                {
                    break;
                }

                yield return 0;
            }

            string wwwError = String.Empty;
            if (www.error != null)
            {
                wwwError = www.error;
            }

            // An unfinished download, an error string or an empty body counts as failure. The loop
            // then waits out the rest of the timeout, so even a fast failure is reported only once
            // the full timeout has passed since the start.
            if (!www.isDone || (wwwError != String.Empty) || (www.bytes.Length == 0))
            {
                while (DateTime.Now.Subtract(nowDT).TotalSeconds < timeout)
                {
                    yield return 0;
                }

                //not handling the response is very important
                ReinsertRequest(iMetaRequest);
                networkErrorDel(ServerErrorType.NetworkError);
                yield break;
            }

            responseMessage = www.bytes;
        }

        //handleResponseMessage
        if ( AddResponse( responseMessage, iMetaRequest.quick, iMetaRequest.handler, iMetaRequest.handler2 ) == false )
        {
            ReinsertRequest(iMetaRequest);
            networkErrorDel(ServerErrorType.NetworkError);
        }

        yield break;
    }

    /// <summary>
    /// URL-safe Base64: '+' becomes '-' and '/' becomes '_'; '=' padding stays, and EscapeURL
    /// handles it.
    /// </summary>
    private string Base64Convert(byte[] data)
    {
        return Convert.ToBase64String( data ).Replace('+', '-').Replace('/', '_');
    }

    /// <summary>
    /// Patches the nonce, encrypts with d3/d4, then signs the ciphertext with d0. A 240-byte
    /// ciphertext goes in the query as Q and H; a 256-byte one becomes a 272-byte POST body with
    /// the 16-byte hash first. Setting iRequestURL marks the request as in flight.
    /// </summary>
    private void SendRequest(MetaRequest message)
    {
        string msg = PatchNonce(message.cardMessage, message);

        //now encrypt it
        byte[] p62 = EncryptAes(System.Text.Encoding.UTF8.GetBytes(msg), d3, d4);

        byte[] d0_n = CalculateD0(p62);
        //send/ receive messages
        if (p62.Length < 256)
        {
            string encodedMessage = WWW.EscapeURL(Base64Convert(p62));
            string encodedHashMessage = WWW.EscapeURL(Base64Convert(d0_n));

            iRequestData = null;
            iRequestURL = serverURL + message.type + "/?Q=" + encodedMessage + "&H=" + encodedHashMessage;
        }
        else
        {
            iRequestData = new byte[d0_n.Length + p62.Length];
            System.Buffer.BlockCopy(d0_n, 0, iRequestData, 0, d0_n.Length);
            System.Buffer.BlockCopy(p62, 0, iRequestData, d0_n.Length, p62.Length);
            iRequestURL = serverURL + message.type + "/";
        }

        this.StartCoroutine(MonoSingletonAuto<ServerDataManager>.Instance.iSendRequest(message));
    }

    /// <summary>
    /// Sends an unqueued, unencrypted GET and ignores the reply.
    /// </summary>
    public void SendRawMessage(string message)
    {
        var w = new WWW(serverURL + message);
        this.StartCoroutine(iWaitRawMessage(w));
    }

    /// <summary>
    /// Polls every 0.1 s and stops waiting after about 5 s (50 waits).
    /// </summary>
    private IEnumerator iWaitRawMessage(WWW w)
    {
        int waits = 0;
        while (!w.isDone)
        {
            yield return new WaitForSeconds(0.1f);
            waits++;
            if (waits > 50)
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// The request object must serialize nonce and retry fields as 2147483647 for PatchNonce to
    /// replace them at send time.
    /// </summary>
    public void AddMessage(string type, CardMessageRequest cm, ServerResponseDel del, ProfileResponseDel del2 = null)
    {
        string msg = LitJson.JsonMapper.ToJson(cm);

        lock (requestQueue)
        {
            requestQueue.Add(new MetaRequest(type, msg, false, del, del2));
        }
    }

    public void AddMessageQuick(string type, CardMessageRequest cm, ServerResponseDel del, ProfileResponseDel del2 = null)
    {
        string msg = LitJson.JsonMapper.ToJson(cm);

        lock (requestQueue)
        {
            requestQueue.Add(new MetaRequest(type, msg, true, del, del2));
        }
    }

    public bool LastRequestCleared()
    {
        if (iRequestURL == String.Empty)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only clears the in-flight marker when at least one response arrived, which lets the next
    /// queued request go out.
    /// </summary>
    private void HandleReceivedMessages()
    {
        lock (responseQueue)
        {
            if (responseQueue.Count == 0)
            {
                return;
            }

            while (responseQueue.Count > 0)
            {
                MetaResponse resp = responseQueue[0];
                responseQueue.RemoveAt(0);
                HandleAMessage(resp);
            }

            iRequestURL = String.Empty;
        }
    }

    /// <summary>
    /// Walks the response lines by CID: finished lines are skipped, error lines go to
    /// HandleResponseError, generic lines go to handler2, and all others go to ProfileManager. Any
    /// exception becomes MalformedData. handler is then called once with the error flag, and only
    /// an error-free reply adjusts the nonces.
    /// </summary>
    private void HandleAMessage(MetaResponse response)
    {
        //track the error state
        bool error = false;

        try
        {
            for (int i = 0; i < response.data.Count; i++)
            {
                LitJson.JsonData dataLine = response.data[i];
                MetaMessageResponseID r = (MetaMessageResponseID)(int)dataLine["CID"];

                switch (r)
                {
                    case MetaMessageResponseID.ResponseFinished:
                        break;

                    case MetaMessageResponseID.ResponseError:

                        MetaUTF8String cm7 = (MetaUTF8String)(string)dataLine["Str"];

                        if (HandleResponseError((string)cm7))
                        {
                            error = true;
                        }
                        //only flag a really bad response
                        break;

                    case MetaMessageResponseID.ResponseGeneric:

                        if (response.handler2 != null)
                        {
                            response.handler2(dataLine);
                        }
                        break;

                    default:
                        MonoSingletonAuto<ProfileManager>.Instance.HandleMessages(dataLine);
                        break;
                }
            }

        }
        catch (Exception ex)
        {
            error = true;
            SetServerError(ServerErrorType.MalformedData, ex.ToString());
        }

        ClientDelegateResponse(response.handler, error);

        if (error)
        {
            return;
        }

        // A GracefulFail reply rolls back the send nonce and clears the error, so the next send
        // reuses that nonce value.
        if (serverErrorType == ServerErrorType.GracefulFail)
        {
            RollBackNonce();
            ClearServerError();
        }
        else if (response.quick)
        {
            IgnoreNonce();
        }
    }

    public bool AddResponse(byte[] responseMessage, bool quick, ServerResponseDel del, ProfileResponseDel del2)
    {
        lock (responseQueue)
        {
            try
            {
                responseQueue.Add(new MetaResponse(responseMessage, quick, del, del2));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Keys match exactly and case-sensitively; Add throws on a duplicate, so each string can
    /// appear only once.
    /// </summary>
    private void BuildErrorMaps()
    {
        this.ErrorStringToType = new Dictionary<string, ServerErrorType>();

        ErrorStringToType.Add("Already logged in", ServerErrorType.MultipleActiveLogIns);
        ErrorStringToType.Add("Retry timeout", ServerErrorType.TimeOut);
        ErrorStringToType.Add("User cancel", ServerErrorType.UserCancel);
        ErrorStringToType.Add("Network error", ServerErrorType.NetworkError);
        ErrorStringToType.Add("Forced update", ServerErrorType.ForcedUpdate);
        ErrorStringToType.Add("Data update", ServerErrorType.DataUpdate);
        ErrorStringToType.Add("Server maintenance", ServerErrorType.ServerMaintenance);
        ErrorStringToType.Add("Malformed data", ServerErrorType.MalformedData);
        ErrorStringToType.Add("Kicked from cartel", ServerErrorType.KickedFromCartel);
        ErrorStringToType.Add("ProfileError4", ServerErrorType.ProfileError4);
        ErrorStringToType.Add("ProfileError5", ServerErrorType.ProfileError5);
        ErrorStringToType.Add("ProfileError7", ServerErrorType.ProfileError7);
        ErrorStringToType.Add("AppStoreError", ServerErrorType.AppStoreError);
        ErrorStringToType.Add("Room deleted", ServerErrorType.ChatRoomDeleted);
        ErrorStringToType.Add("Profile blocked", ServerErrorType.ProfileBlocked);
        ErrorStringToType.Add("Device unsupported", ServerErrorType.DeviceUnsupported);
        ErrorStringToType.Add("Server refused", ServerErrorType.ServerRefused);
        ErrorStringToType.Add("No connection", ServerErrorType.NoConnection);
        ErrorStringToType.Add("Possible portal", ServerErrorType.Portal);
        ErrorStringToType.Add("GracefulFail", ServerErrorType.GracefulFail);
        ErrorStringToType.Add("BeingAttacked", ServerErrorType.BeingAttacked);
    }

    public void SetServerError(ServerErrorType type, string message = "")
    {
        serverErrorType = type;
        serverErrorMessage = message;
    }

    public void ClearServerError()
    {
        serverErrorType = ServerErrorType.None;
        serverErrorMessage = String.Empty;
    }

    /// <summary>
    /// Resets connectivity to force a new probe, clears the in-flight marker and rolls back the
    /// send nonce. The request itself is already back at the front of the queue from iSendRequest's
    /// failure path.
    /// </summary>
    public void RetryLastRequest()
    {
        this.RetryConnectivity();
        iRequestURL = String.Empty;
        RollBackNonce();
    }

    /// <summary>
    /// Drops the head of the queue (after a failure, the reinserted request), sets UserCancel,
    /// which is fatal, and reports an error to that request's handler.
    /// </summary>
    public bool FailLastRequest()
    {
        MetaRequest cr = null;

        lock (requestQueue)
        {
            if (requestQueue.Count > 0)
            {
                cr = requestQueue[0];
                requestQueue.RemoveAt(0);
            }
        }

        if (cr != null)
        {
            SetServerError(ServerErrorType.UserCancel, String.Empty);
            ClientDelegateResponse(cr.handler, true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Strings without a mapping become ServerRefused.
    /// </summary>
    private ServerErrorType MapErrorMessageToType(string message)
    {
        if (ErrorStringToType.ContainsKey(message))
        {
            return ErrorStringToType[message];
        }
        else
        {
            return ServerErrorType.ServerRefused;
        }
    }

    /// <summary>
    /// Splits at the first colon: "Server maintenance:back soon" gives ServerMaintenance and "back
    /// soon", while "Oops" gives ServerRefused with the whole text. Split always yields at least
    /// one element. The error is recorded in every case, but only GracefulFail returns false, so it
    /// is the only type HandleAMessage does not flag as an error.
    /// </summary>
    private bool HandleResponseError(string message)
    {
        ServerErrorType servErrorType = ServerErrorType.ServerRefused;
        string servErrorMessage = String.Empty;

        //split the error message into  <type> <:> <error>
        string[] split = message.Split(new Char[] { ':' }, 2);

        if (split.Length > 0)
        {
            servErrorType = MapErrorMessageToType(split[0]);
        }

        if (split.Length > 1)
        {
            servErrorMessage = split[1];
        }
        else
        {
            servErrorMessage = message;
        }

        SetServerError(servErrorType, servErrorMessage);

        switch (servErrorType)
        {
            case ServerErrorType.GracefulFail:
                return false;

            case ServerErrorType.ServerRefused:
                return true;

            default:
                return true;
        }
    }

    private void ClientDelegateResponse(ServerResponseDel del, bool error)
    {
        if (del == null)
        {
            return;
        }

        del(error);
    }

    public ServerErrorType GetErrorType()
    {
        return serverErrorType;
    }

    public string GetErrorString()
    {
        return serverErrorMessage;
    }

    /// <summary>
    /// The random P value gives each probe a distinct URL. Only the exact expected body gives OK;
    /// any other body gives Wrong, and a timeout after 30 s, an error or a null text gives
    /// Unreachable.
    /// </summary>
    private IEnumerator iTestConnectivity()
    {
        DateTime startTime = DateTime.Now;

        WWW www = new WWW(serverURL + "TC/?P=" + UnityEngine.Random.Range(0, Int32.MaxValue).ToString());

        while (!www.isDone)
        {
            if (DateTime.Now.Subtract(startTime).TotalSeconds > 30.0)
            {
                break;
            }

            yield return 0;
        }

        bool hasError = false;
        if (!www.isDone)
        {
            hasError = true;
        }

        if (!String.IsNullOrEmpty(www.error))
        {
            hasError = true;
        }

        if (!hasError && www.text == null)
        {
            hasError = true;
        }

        if (!hasError)
        {
            if (www.text == "AJ:31.8.13")
            {
                metaConnectivity = MetaConnectivity.OK;
            }
            else
            {
                metaConnectivity = MetaConnectivity.Wrong;
            }
        }
        else
        {
            metaConnectivity = MetaConnectivity.Unreachable;
        }
    }

    /// <summary>
    /// Backdating by 30 s makes the next TestConnectivity call start a probe, while the Undefined
    /// state blocks sending until that probe ends.
    /// </summary>
    public void RetryConnectivity()
    {
        metaConnectivity = MetaConnectivity.Undefined;
        testConnectivityTimer = DateTime.UtcNow.AddSeconds(-30.0);
    }

    /// <summary>
    /// Starts at most one probe every 30 s; between probes metaConnectivity keeps its last result.
    /// </summary>
    private void TestConnectivity()
    {
        if ((DateTime.UtcNow - testConnectivityTimer).TotalSeconds > 30.0)
        {
            testConnectivityTimer = DateTime.UtcNow;
            this.StartCoroutine(MonoSingletonAuto<ServerDataManager>.Instance.iTestConnectivity());
        }
    }

    /// <summary>
    /// Matches only the exact text with no space after the colon. With sndMsgNonce 7 and retry 1,
    /// the placeholders become 7 and 1 and the counter moves to 8.
    /// </summary>
    public string PatchNonce(string msg, ServerDataManager.MetaRequest message)
    {
        msg = msg.Replace("\"nonce\":2147483647", "\"nonce\":" + sndMsgNonce);
        msg = msg.Replace("\"retry\":2147483647", "\"retry\":" + message.retry);

        ++sndMsgNonce;

        return (msg);
    }

    /// <summary>
    /// Increments before comparing, so it expects exactly the previous value plus one, and the
    /// counter advances even when the check fails.
    /// </summary>
    public bool CheckRecMsgNonce(int msgNonce)
    {
        ++recMsgNonce;

        if (msgNonce != recMsgNonce)
        {
            return (false);
        }

        return (true);
    }

    /// <summary>
    /// Sets both counters to the same starting value.
    /// </summary>
    public void SetMsgNonce(int value)
    {
        this.sndMsgNonce = value;
        this.recMsgNonce = this.sndMsgNonce;
    }

    public void RollBackNonce()
    {
        --sndMsgNonce;
    }

    /// <summary>
    /// Moves both counters back by one after a quick request's reply.
    /// </summary>
    public void IgnoreNonce()
    {
        --sndMsgNonce;
        --recMsgNonce;
    }

    //Trying to get the binary reader to behave itself
    public static byte[] ReadAllBytes(BinaryReader reader)
    {
        const int bufferSize = 4096;
        using (var ms = new MemoryStream())
        {
            byte[] buffer = new byte[bufferSize];
            int count;
            while ((count = reader.Read(buffer, 0, buffer.Length)) != 0)
                ms.Write(buffer, 0, count);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Each byte in decimal followed by a space: {1, 255} gives "1 255 ".
    /// </summary>
    public static string GetArrayString(byte[] input)
    {
        string r = string.Empty;
        foreach (byte b in input)
        {
            r += b.ToString() + " ";
        }

        return r;
    }


}
