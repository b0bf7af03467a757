/*
 * Builds and parses a table query message, like the plain request but with a richer settings
 * block. That block holds a top or bottom count by member or index, where and year flags,
 * per-value top counts and a closing sort-order section. ToBytes always writes settings version 3,
 * while readFromBytes also accepts older settings without the two extra flags. The packed field
 * classes at the end carry the uint ids of fields and members for both request types.
 */
using System;
using System.Collections.Generic;
using WelleLia.CubeBrowser.Data;
using WelleLia.FileControl;

namespace WelleLia.CubeBrowser.Package {
    public class TableRequestPackage : CubePackage {
        private const byte MEMBER_SORT_VALUE = 157;
        private static Random rand;
        private long requestId;
        public long RequestId {
            get { return requestId; }
            set { requestId = value; }
		}
        public bool FullQuery { get; set; }
        public TopCountMode TopCountMode { get; set; }
        public bool UseWhere { get; set; }
        public bool ExcludeYear { get; set; }
        public bool KeepOlapSortOrder { get; set; }
        public uint TopCountMember { get; set; }
        /// <summary>
        /// -1 means no index, and TopCountMember 0 means no member.
        /// </summary>
        private int _topCountIndex = -1;
        public int TopCountIndex {
            get { return _topCountIndex; }
            set { _topCountIndex = value; }
        }

        private byte fileVersion;
        
        public List<PackedValueField> Values { get; private set; }
        public List<PackedSplitField> Rows { get; private set; }
        public List<PackedSplitField> Columns { get; private set; }
        public List<PackedSplitField> Filters { get; private set; }

        /// <summary>
        /// Creates the shared Random on first use and draws an id below 999,999,999, as the plain
        /// request does.
        /// </summary>
        public TableRequestPackage(byte fileVersion) {
            this.fileVersion = fileVersion;
            if (rand == null)
                rand = new Random((int)DateTime.Now.Ticks);
            RequestId = rand.Next(999999999);

            Values = new List<PackedValueField>();
            Rows = new List<PackedSplitField>();
            Columns = new List<PackedSplitField>();
            Filters = new List<PackedSplitField>();
        }

        public TableRequestPackage(byte[] input, byte fileVersion) {
            this.fileVersion = fileVersion;
            Values = new List<PackedValueField>();
            Rows = new List<PackedSplitField>();
            Columns = new List<PackedSplitField>();
            Filters = new List<PackedSplitField>();

            readFromBytes(input);
        }

        public TableRequestPackage() : this(0) {
        }

        public TableRequestPackage(DataDimension colDimension, DataDimension rowDimension)
            : this() {
            SolveDimension(colDimension, Columns);
            SolveDimension(rowDimension, Rows);
        }

        public TableRequestPackage(DataDimension colDimension, DataDimension rowDimension, List<PackedSplitField> filters)
            : this(colDimension, rowDimension) {
            this.Filters.AddRange(filters);
        }

        /// <summary>
        /// An axis with item 0 stays IncludeAll with no members. Other axes become restricted
        /// fields with repeated members dropped in first-seen order; for example, items 5, 3, 5
        /// give members 5, 3.
        /// </summary>
        private void SolveDimension(DataDimension colDimension, List<PackedSplitField> list) {
            foreach (var axis in colDimension.AxisList) {
                var s = new PackedSplitField(axis.Item);
                if (axis.Item != 0) {
                    s.IncludeAll = false;
                    List<uint> included = new List<uint>();
                    foreach (DataAxisItem<uint> item in axis) {
                        if (!included.Contains(item.Item)) {
                            s.IncludedMembers.Add(new PackedMemberField(item.Item));
                            included.Add(item.Item);
                        }
                    }
                }
                list.Add(s);
            }
        }

        private PackedField readMeasureField(ByteReader br) {
            return readMeasureField(br, true);
        }

        /// <summary>
        /// When a top count is active, an int TopCount follows the id, or follows the 151 marker
        /// before the string that is skipped. This relies on TopCountMode having already been read
        /// from the settings.
        /// </summary>
        private PackedField readMeasureField(ByteReader br, bool addField) {
            var packedMeasure = new PackedValueField(br.ReadUInt());
            Values.Add(packedMeasure);

            if (br.PeekByte() == 151) {
                br.ReadByte();
                if (TopCountMode != TopCountMode.None) {
                    packedMeasure.TopCount = br.ReadInt();
                }
                br.ReadString();
            } else if (TopCountMode != TopCountMode.None) {
                packedMeasure.TopCount = br.ReadInt();
            }
            return packedMeasure;
        }

        /// <summary>
        /// Layout after the type byte: a long id, a settings byte, then the same section markers as
        /// the plain request plus 105.
        /// </summary>
        private void readFromBytes(byte[] input) {
            var br = new ByteReader(input);

            br.ReadByte();
            requestId = br.ReadLong();

            // Settings byte: 0 means no settings, and 3 or more adds the where and exclude-year
            // flags after the full-query flag.
            byte settings = br.ReadByte();
            if (settings > 0) {
                // Top-count code: 0 is none, 1 to 3 are top count and 5 to 7 are bottom count. A
                // code mod 4 of 2 adds a member id and 3 adds an index; for example, 7 is bottom
                // count by index, read as the next uint.
                byte topCount = br.ReadByte();
                if (topCount > 0) {
                    TopCountMode = topCount > 4 ? TopCountMode.BottomCount : TopCountMode.TopCount;
                    if (topCount % 4 == 2) {
                        TopCountMember = br.ReadUInt();
                    } else if (topCount % 4 == 3) {
                        TopCountIndex = (int)br.ReadUInt();
                    }
                }
                if (br.ReadByte() == 1) {
                    FullQuery = true;
                }
                if (settings >= 3) {
                    UseWhere = br.ReadBool();
                    ExcludeYear = br.ReadBool();
                }
            }
            while (br.CanRead) {
                byte type = br.ReadByte();
                if (type == 102 || type == 101 || type == 104) {
                    while (br.PeekByte() == 150) {
                        br.ReadByte();
                        var uId = br.ReadUInt();
                        var packedSplitField = new PackedSplitField(uId);
                        switch (type) {
                            case 101:
                                this.Rows.Add(packedSplitField);
                                break;
                            case 102:
                                this.Columns.Add(packedSplitField);
                                break;
                            case 104:
                                this.Filters.Add(packedSplitField);
                                break;
                        }
                        // The field is restricted only when its first member marker is 155;
                        // members marked 156 keep IncludeAll true, matching how writeSplitField
                        // writes them.
                        packedSplitField.IncludeAll = br.PeekByte() != 155;
                        while (br.PeekByte() == 155) {
                            br.ReadByte();
                            var memberId = br.ReadUInt();
                            packedSplitField.IncludedMembers.Add(new PackedMemberField(memberId));
                        }
                        while (br.PeekByte() == 156) {
                            br.ReadByte();
                            var memberId = br.ReadUInt();
                            packedSplitField.IncludedMembers.Add(new PackedMemberField(memberId));
                        }
                    }
                } else if (type == 103) {
                    // Only entries marked 150 are decoded as measures.
                    while (br.PeekByte() == 150 || br.PeekByte() == 160) {
                        byte dataType = br.ReadByte();
                        if (dataType == 150) {
                            readMeasureField(br);
                        }
                    }
                } else if (type == 105) {
                    // Section 105 carries the sort-order flag, which ToBytes always writes last.
                    KeepOlapSortOrder = br.ReadBool();
                }
            }
        }

        public override byte[] ToBytes() {
            var bw = new ByteWriter();

            // REQUEST_TABLE_ID
            bw.writeByte(102);

            bw.writeLong(RequestId);

            // Settings version 3: the top-count code, full query, use-where and exclude-year
            // always follow.
            bw.writeByte(3);
            if (this.TopCountMode != TopCountMode.None) {
                // Bottom count adds 4 to the code, and a set member takes priority over a set
                // index; for example, bottom count with index 2 writes code 7 and then 2.
                var add = this.TopCountMode == TopCountMode.BottomCount ? 4 : 0;
                if (TopCountMember != 0) {
                    bw.writeByte(2 + add);
                    bw.writeUInt(TopCountMember);
                } else if (TopCountIndex != -1) {
                    bw.writeByte(3 + add);
                    bw.writeUInt((uint)TopCountIndex);
                } else {
                    bw.writeByte(1 + add);
                }
            } else {
                bw.writeByte(0);
            }

            bw.writeBool(FullQuery);

            bw.writeBool(UseWhere);
            bw.writeBool(ExcludeYear);

            // Sections follow in the order rows, columns, values, filters; an empty list writes no
            // header.
            if (Rows.Count > 0) {
                bw.writeByte(101);
                foreach (var field in Rows) {
                    writeSplitField(bw, field, fileVersion);
                }
            }
            if (Columns.Count > 0) {
                bw.writeByte(102);
                foreach (var field in Columns) {
                    writeSplitField(bw, field, fileVersion);
                }
            }
            if (Values.Count > 0) {
                bw.writeByte(103);
                foreach (var field in Values) {
                    bw.writeByte(150);
                    bw.writeUInt(field.Id);

                    // Per-value top counts are written only when a top-count mode is set, matching
                    // the reader's condition.
                    if (TopCountMode != TopCountMode.None) {
                        bw.writeInt(field.TopCount);
                    }
                }
            }
            if (Filters.Count > 0) {
                bw.writeByte(104);
                foreach (var field in Filters) {
                    writeSplitField(bw, field, fileVersion);
                }
            }


            bw.writeByte(105);
            bw.writeBool(KeepOlapSortOrder);
            

            return bw.GetBytes();
        }

        /// <summary>
        /// IncludeAll fields list their members with marker 156 and restricted fields with 155; the
        /// reader uses that marker to restore IncludeAll.
        /// </summary>
        private void writeSplitField(ByteWriter bw, PackedSplitField s, byte fileVersion) {
            bw.writeByte(150);
            bw.writeUInt(s.Id);
            if (s.IncludeAll) {
                if (s.IncludedMembers.Count > 0) {
                    foreach (PackedMemberField member in s.IncludedMembers) {
                        bw.writeByte(156);
                        bw.writeUInt(member.Id);
                    }
                }
            } else {
                foreach (PackedMemberField member in s.IncludedMembers) {
                    bw.writeByte(155);
                    bw.writeUInt(member.Id);
                }
            }
        }
    }

    /// <summary>
    /// Holds the uint id that identifies a field or member in the message.
    /// </summary>
    public class PackedField {
        public uint Id { get; set; }

        public PackedField(uint uId) {
            Id = uId;
        }
    }

    public class PackedMemberField : PackedField {
        public bool Included { get; set; }

        public PackedMemberField(uint id)
            : base(id) {
        }
    }

    /// <summary>
    /// A field with its member list. It starts as IncludeAll with no members, meaning no
    /// restriction unless IncludeAll is cleared.
    /// </summary>
    public class PackedSplitField : PackedField {
        private uint uId;

        public bool IncludeAll { get; set; }
        public List<PackedMemberField> IncludedMembers { get; private set; }

        public PackedSplitField(uint uId)
            : base(uId) {
            IncludedMembers = new List<PackedMemberField>();
            IncludeAll = true;
        }
    }
}
