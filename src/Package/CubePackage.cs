/*
 * Turns incoming byte messages into typed package objects and defines several packages that read
 * or write their own layout. The first byte of every message is its type code. FromBytes picks a
 * class by that byte and passes it the whole array, so a constructor that reads the array first
 * skips that byte. It then reads the fields in the exact order the matching ToBytes writes them.
 * DataPackage decodes request results into cells, DataPointUpdatePackage round-trips an edited
 * value, and FileUpdatePackage writes received files into the program folder or a staging folder.
 */
using System;
using System.Collections.Generic;
using WelleLia.CubeBrowser.Data;
using SevenZip.Compression.LZMA;
using WelleLia.FileControl;

namespace WelleLia.CubeBrowser.Package {
    public class CubePackage {
        /// <summary>
        /// Dispatches on the first byte only. An unknown code returns null, so callers must check
        /// for null, and an empty array throws before any check. The ping and ping-response
        /// packages ignore the rest of the input.
        /// </summary>
        public static CubePackage FromBytes(byte[] input) {
            if (input[0] == 51) {
                return new LoginResponsePackage(input);
            } else if (input[0] == 54) {
                return new RegisterKeyResponsePackage(input);
            } else if (input[0] == 56) {
                return new PasswordChangeResponsePackage(input);
            } else if (input[0] == 57) {
                return new ForgotPasswordResponsePackage(input);
            } else if (input[0] == 61) {
                return new DataPointUpdatePackage(input);
            } else if (input[0] == (byte)CubeCommand.MESSAGE) {
                return new MessagePackage(input);
            } else if (input[0] == (byte)CubeCommand.PING) {
                return new PingPackage();
            } else if (input[0] == (byte)CubeCommand.PING_RESPONSE) {
                return new PingResponsePackage();
            } else if (input[0] == 83) {
                return new DisconnectPackage(input);
            } else if (input[0] == 84) {
                return new ThrowOutPackage(input);
            } else if (input[0] == 89) {
                return new LicenseResponsePackage(input);
            } else if (input[0] == 92) {
                return new VersionUpdatePackage(input);
            } else if (input[0] == 95) {
                return new FileUpdatePackage(input);
            } else if (input[0] == 97) {
                return new StructureIndexPackage(input);
            } else if (input[0] == 98) {
                return new StructureFragmentPackage(input);
            } else if (input[0] == 99) {
                return new StructureFragmentValuePackage(input);
            } else if (input[0] == 105) {
                return new DataPackage(input);
            } else if (input[0] == (byte)EPackageType.Table) {
                return new TableDataPackage(input);
			} else if (input[0] == 107) {
				return new MoreInfoPackage(input);
            } else if (input[0] == (byte)EPackageType.RequestError) {
                return new RequestErrorPackage(input);
            } else if (input[0] == 111) {
                return new StructurePatternPackage(input);
            } else {
                return null;
            }
        }

        /// <summary>
        /// The default encoding is a single zero byte; subclasses that are sent replace it with
        /// their own layout.
        /// </summary>
        public virtual byte[] ToBytes() {
            return new byte[1];
        }
    }

    /// <summary>
    /// Result of a data request: a progress value, a root field id and a list of cells, where each
    /// cell is a combination of member ids with one float value.
    /// </summary>
    public class DataPackage : CubePackage {
        public PackedFieldOld Data;

        public List<PackedDataOld> Cells = new List<PackedDataOld>();
        private long requestId;

        public bool Error { get; set; }
        public float Progress;

        public long RequestId {
            get { return requestId; }
            set { requestId = value; }
        }

        public DataPackage() {
        }

        public DataPackage(long requestId) {
            this.requestId = requestId;
        }

        /// <summary>
        /// Layout after the type byte: a long request id, a float progress, then, if progress is
        /// not negative, a uint field id and sections. An exception ends parsing and leaves the
        /// fields read up to that point.
        /// </summary>
        public DataPackage(byte[] input) {
            try {
                ByteReader br = new ByteReader(input);

                br.ReadByte();

                requestId = br.ReadLong();

                Progress = br.ReadFloat();

                // A negative progress marks the response as an error, and nothing after it is
                // read.
                if (Progress < 0)
                    Error = true;
                else {
                    Error = false;
                    Data = new PackedFieldOld(br.ReadUInt());

                    while (br.CanRead) {
                        // Bytes other than 105 are taken as unknown section headers and skipped
                        // one at a time.
                        byte type = br.ReadByte();
                        if (type == 105) {
                            // Each cell is 160, an int count, that many uint member ids and a
                            // float value; for example, two members take 1 + 4 + 8 + 4 = 17 bytes.
                            while (br.PeekByte() == 160) {
                                br.ReadByte();
                                var packedData = new PackedDataOld();
                                var length = br.ReadInt();
                                for (int i = 0; i < length; i++) {
                                    packedData.Members.Add(new PackedMemberOld(br.ReadUInt()));
                                }
                                packedData.Value = br.ReadFloat();
                                Cells.Add(packedData);
                            }
                        }
                    }
                }
            } catch (Exception) {
            }
        }

        public override byte[] ToBytes() {
            return base.ToBytes();
        }
    }

    /// <summary>
    /// Edit of one data point, sent and received with the same field order; the Id is optional and
    /// is flagged by a leading byte.
    /// </summary>
    public class DataPointUpdatePackage : CubePackage {
        internal DateTime Date;
        internal string Source;
        internal string Comment;
        internal int QCStatus;
        internal DateTime QCDate;
        internal string ReviseComment;
        internal string Asset;
        internal string Data;
        internal int Year;
        internal float OldValue;
        internal float NewValue;
        internal long Id;
        internal bool IdSet;

        public DataPointUpdatePackage(byte[] input) {
            var br = new ByteReader(input);
            br.ReadByte(); // SKIP ID;
            // Only 1 means an id follows; the writer uses 2 for no id, and any other value is also
            // read as no id.
            if(br.ReadByte() == 1) {
                IdSet = true;
                Id = br.ReadLong();
            } else {
                IdSet = false;
            }
            // Dates travel as DateTime tick counts in eight bytes.
            Date = new DateTime(br.ReadLong());
            Source = br.ReadString();
            Comment = br.ReadString();
            QCStatus = br.ReadInt();
            QCDate = new DateTime(br.ReadLong());
            ReviseComment = br.ReadString();
            Asset = br.ReadString();
            Data = br.ReadString();
            Year = br.ReadInt();
            OldValue = br.ReadFloat();
            NewValue = br.ReadFloat();
        }

        /// <summary>
        /// Creates a new edit without an id; both dates are set to tick 0, which is
        /// DateTime.MinValue, and the QC status starts at 0.
        /// </summary>
        public DataPointUpdatePackage(string source, string comment, string asset, string data, int year, float oldValue, float newValue) {
            Date = new DateTime(0);
            Source = source;
            Comment = comment;
            QCStatus = 0;
            QCDate = new DateTime(0);
            ReviseComment = "";
            Asset = asset;
            Data = data;
            Year = year;
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Same as the constructor above, but marks the id as present so that ToBytes writes flag 1
        /// followed by the id.
        /// </summary>
        public DataPointUpdatePackage(long id, string source, string comment, string asset, string data, int year, float oldValue, float newValue) :
            this(source, comment, asset, data, year, oldValue, newValue) {
            Id = id;
            IdSet = true;
        }

        public override byte[] ToBytes() {
            ByteWriter sw = new ByteWriter();
            sw.writeByte(61);// ID
            if(IdSet) {
                sw.writeByte(1);
                sw.writeLong(Id);
            } else {
                sw.writeByte(2);
            }
            sw.writeLong(Date.Ticks);
            sw.writeString(Source);
            sw.writeString(Comment);
            sw.writeInt(QCStatus);
            sw.writeLong(QCDate.Ticks);
            sw.writeString(ReviseComment);
            sw.writeString(Asset);
            sw.writeString(Data);
            sw.writeInt(Year);
            sw.writeFloat(OldValue);
            sw.writeFloat(NewValue);
            return sw.GetBytes();
        }
    }

    public class DisconnectPackage : CubePackage {
        public DisconnectPackage() {
        }

        /// <summary>
        /// This class reads nothing from the input.
        /// </summary>
        public DisconnectPackage(byte[] input) {
        }

        public override byte[] ToBytes() {
            ByteWriter bw = new ByteWriter();
            bw.writeByte(83);
            return bw.GetBytes();
        }
    }

    /// <summary>
    /// User feedback report; the type enum is narrowed to one byte, and the running program's
    /// version string is appended when the report is sent.
    /// </summary>
    public class FeedbackPackage : CubePackage {
        private byte type;
        private string name;
        private string description;
        private string instructions;
        private string behaviour;
        private string behaviourExpected;
        private string version;

        public FeedbackPackage(FeedbackType type, string name, string description, string instructions, string behaviour, string behaviourExpected) {
            this.type = (byte) type;
            this.name = name;
            this.description = description;
            this.instructions = instructions;
            this.behaviour = behaviour;
            this.behaviourExpected = behaviourExpected;

            // The version comes from the entry assembly, the executable that started the process,
            // not from this library.
            Version ver = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            version = ver.ToString();
        }

        public override byte[] ToBytes() {
            ByteWriter bw = new ByteWriter();
            bw.writeByte(65);
            bw.writeByte(type);

            bw.writeString(name);
            bw.writeString(description);
            bw.writeString(instructions);
            bw.writeString(behaviour);
            bw.writeString(behaviourExpected);
            bw.writeString(version);
            return bw.GetBytes();
        }
    }

    /// <summary>
    /// Receives a batch of files and writes them to disk during construction. Error is set if any
    /// step throws, and files written before that point stay on disk.
    /// </summary>
    public class FileUpdatePackage : CubePackage {
        public bool Error { get; set; }

        public FileUpdatePackage(byte[] input) {
            try {
                // The staging folder is emptied and recreated on every update, so files from an
                // earlier batch do not survive.
                string newPath = FilePath.ProgramFolder + "\\ToInstall";

                if (System.IO.Directory.Exists(newPath)) {
                    System.IO.Directory.Delete(newPath, true);
                }

                System.IO.Directory.CreateDirectory(newPath);

                ByteReader br = new ByteReader(input);

                br.ReadByte();
                // Each entry is a terminated path string, an int length and that many raw bytes.
                while (br.HasNext()) {
                    string path = br.ReadString();
                    int length = br.ReadInt();
                    byte[] value = new byte[length];
                    for (int i = 0; i < length; i++) {
                        value[i] = br.ReadByte();
                    }
                    // Paths beginning with REClientUpdate go straight into the program folder with
                    // a separator added, and the backslash-prefixed form below is appended as it
                    // is. Any other path is staged under ToInstall.
                    if (path.StartsWith("REClientUpdate")) {
                        // Entries whose resolved path leaves the target folder are skipped without
                        // setting Error.
                        if (!IsInsideFolder(FilePath.ProgramFolder + "\\", FilePath.ProgramFolder + "\\" + path)) {
                            continue;
                        }
                        if (System.IO.File.Exists(FilePath.ProgramFolder + "\\" + path)) {
                            System.IO.FileAttributes attributes = System.IO.File.GetAttributes(FilePath.ProgramFolder + "\\" + path);

                            // Clearing the read-only flag lets WriteAllBytes overwrite an existing
                            // file, which it refuses to do for read-only files.
                            attributes = attributes & ~System.IO.FileAttributes.ReadOnly;

                            System.IO.File.SetAttributes(FilePath.ProgramFolder + "\\" + path, attributes);
                        }

                        System.IO.File.WriteAllBytes(FilePath.ProgramFolder + "\\" + path, value);
                    } else if (path.StartsWith("\\REClientUpdate")) {
                        if (!IsInsideFolder(FilePath.ProgramFolder + "\\", FilePath.ProgramFolder + path)) {
                            continue;
                        }
                        if (System.IO.File.Exists(FilePath.ProgramFolder + path)) {
                            System.IO.FileAttributes attributes = System.IO.File.GetAttributes(FilePath.ProgramFolder + path);

                            attributes = attributes & ~System.IO.FileAttributes.ReadOnly;

                            System.IO.File.SetAttributes(FilePath.ProgramFolder + path, attributes);
                        }

                        System.IO.File.WriteAllBytes(FilePath.ProgramFolder + path, value);
                    } else {
                        // newPath has no trailing separator, so staged paths need a leading
                        // backslash; for example, \bin\a.dll lands in ToInstall\bin\a.dll.
                        if (!IsInsideFolder(newPath, newPath + path)) {
                            continue;
                        }
                        // Takes the folder part up to the last backslash; a path with no backslash
                        // makes Substring throw, which ends the loop and sets Error.
                        string dir = path.Substring(0, path.LastIndexOf("\\"));

                        if (!System.IO.Directory.Exists(newPath + dir)) {
                            System.IO.Directory.CreateDirectory(newPath + dir);
                        }
                        if (System.IO.File.Exists(newPath + path)) {
                            System.IO.FileAttributes attributes = System.IO.File.GetAttributes(newPath + path);

                            attributes = attributes & ~System.IO.FileAttributes.ReadOnly;

                            System.IO.File.SetAttributes(newPath + path, attributes);
                        }

                        System.IO.File.WriteAllBytes(newPath + path, value);
                    }
                }
            } catch (Exception) {
                Error = true;
            }
        }

        /// <summary>
        /// Resolves both paths, which removes . and .. segments, and tests for a case-insensitive
        /// prefix match against the base with exactly one trailing separator.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string target) {
            // The trailing separator stops a sibling such as C:\App2 from matching the base
            // C:\App; for example, C:\App\..\x resolves to C:\x and is rejected.
            string root = System.IO.Path.GetFullPath(baseFolder).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(target);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
