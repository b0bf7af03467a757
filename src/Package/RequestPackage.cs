/*
 * Builds and parses a query message: a random request id, setting flags, then sections for row,
 * column, value and filter fields, each field written as a marker byte plus its uint id. ToBytes
 * writes one layout. readFromBytes accepts that layout plus member markers 156 and, for local-file
 * requests, length-prefixed calculated values, keeping only their measure ids. Geo requests
 * replace rows and values with latitude and longitude and send only the last column.
 */
using System;
using System.Collections.Generic;
using WelleLia.CubeBrowser.Data;
using WelleLia.CubeBrowser.Structure;

namespace WelleLia.CubeBrowser.Package {
    public class RequestPackage : CubePackage {
        private const byte MEMBER_SORT_VALUE = 157;
        /// <summary>
        /// Shared by all instances and created on first use, so ids come from one sequence seeded
        /// with the clock ticks cut down to int.
        /// </summary>
        private static Random rand;
        private RequestType requestType;

        private long requestId;
        public long RequestId {
            get { return requestId; }
            set { requestId = value; }
        }

        private bool useTopCount;
        public bool UseTopCount {
            get { return useTopCount; }
            set { useTopCount = value; }
        }

        public bool FullQuery { get; set; }
        private byte fileVersion;
        
        public List<PackedField> Values { get; private set; }
        public List<PackedSplitField> Rows { get; private set; }
        public List<PackedSplitField> Columns { get; private set; }
        public List<PackedSplitField> Filters { get; private set; }

        public RequestPackage(RequestType requestType, byte fileVersion) {
            this.fileVersion = fileVersion;
            this.requestType = requestType;
            if (rand == null)
                rand = new Random((int)DateTime.Now.Ticks);
            // Next returns values from 0 up to 999,999,998.
            RequestId = rand.Next(999999999);

            Values = new List<PackedField>();
            Rows = new List<PackedSplitField>();
            Columns = new List<PackedSplitField>();
            Filters = new List<PackedSplitField>();
        }

        /// <summary>
        /// Parsing constructor: the id comes from the bytes, so the random source is neither used
        /// nor created here.
        /// </summary>
        public RequestPackage(byte[] input, RequestType requestType, byte fileVersion) {
            this.fileVersion = fileVersion;
            this.requestType = requestType;
            Values = new List<PackedField>();
            Rows = new List<PackedSplitField>();
            Columns = new List<PackedSplitField>();
            Filters = new List<PackedSplitField>();

            readFromBytes(input);
        }

        public RequestPackage(RequestType requestType)
            : this(requestType, 0) {
        }

        /// <summary>
        /// Requests all data for the given axes; each axis becomes a field limited to exactly the
        /// members listed on it.
        /// </summary>
        public RequestPackage(DataDimension colDimension, DataDimension rowDimension)
            : this(RequestType.All) {
            SolveDimension(colDimension, Columns);
            SolveDimension(rowDimension, Rows);
        }

        public RequestPackage(DataDimension colDimension, DataDimension rowDimension, List<PackedSplitField> filters)
            : this(colDimension, rowDimension) {
            this.Filters.AddRange(filters);
        }

        /// <summary>
        /// Members are added in axis order and repeats are kept, unlike the table request, which
        /// drops them.
        /// </summary>
        private void SolveDimension(DataDimension colDimension, List<PackedSplitField> list) {
            foreach (var axis in colDimension.AxisList) {
                PackedSplitField s = new PackedSplitField(axis.Item);
                s.IncludeAll = false;
                foreach (DataAxisItem<uint> item in axis) {
                    s.IncludedMembers.Add(new PackedMemberField(item.Item));
                }
                list.Add(s);
            }
        }

        private PackedField readMeasureField(ByteReader br) {
            return readMeasureField(br, true);
        }

        /// <summary>
        /// Reads a uint measure id and, if a 151 marker follows, a string that is read only to move
        /// past it. When addField is false, the field is returned without being listed in Values.
        /// </summary>
        private PackedField readMeasureField(ByteReader br, bool addField) {
            var pf = new PackedField(br.ReadUInt());
            if (addField)
                Values.Add(pf);

            if (br.PeekByte() == 151) {
                br.ReadByte();
                br.ReadString();
            }
            return pf;
        }

        /// <summary>
        /// Layout after the type byte: a long id, a settings byte, and, when that byte is above 0,
        /// a top-count flag byte and a full-query flag byte, each true only when it is 1.
        /// </summary>
        private void readFromBytes(byte[] input) {
            var br = new ByteReader(input);

            br.ReadByte();
            requestId = br.ReadLong();

            if (br.ReadByte() > 0) {
                if (br.ReadByte() == 1) {
                    useTopCount = true;
                }
                if (br.ReadByte() == 1) {
                    FullQuery = true;
                }
            }
            // Section headers repeat until the data ends; unknown headers are read and ignored one
            // byte at a time.
            while (br.CanRead) {
                byte type = br.ReadByte();
                // Sections 101, 102 and 104 hold rows, columns and filters. Each field is 150 plus
                // its id, followed by member ids marked 155 or 156.
                if (type == 102 || type == 101 || type == 104) {
                    while (br.PeekByte() == 150) {
                        br.ReadByte();
                        var uId = br.ReadUInt();
                        var psf = new PackedSplitField(uId);
                        switch (type) {
                            case 101:
                                Rows.Add(psf);
                                break;
                            case 102:
                                Columns.Add(psf);
                                break;
                            case 104:
                                Filters.Add(psf);
                                break;
                        }
                        // A field is restricted only when its first member is marked 155; members
                        // marked 156 are listed too, but IncludeAll stays true.
                        psf.IncludeAll = br.PeekByte() != 155;
                        while (br.PeekByte() == 155) {
                            br.ReadByte();
                            var memberId = br.ReadUInt();
                            psf.IncludedMembers.Add(new PackedMemberField(memberId));
                        }
                        while (br.PeekByte() == 156) {
                            br.ReadByte();
                            var memberId = br.ReadUInt();
                            psf.IncludedMembers.Add(new PackedMemberField(memberId));
                        }
                    }
                } else if (type == 103) {
                    // Section 103 holds values: 150 introduces a measure and 160 a calculated
                    // value.
                    while (br.PeekByte() == 150 || br.PeekByte() == 160) {
                        byte dataType = br.ReadByte();
                        if (dataType == 150) {
                            readMeasureField(br);
                        } else if(requestType == RequestType.LocalFile && dataType == 160) 
                        {
                            // A calculated value is a type byte, an int length and that many
                            // bytes. A separate reader parses the block, so the outer cursor moves
                            // past the whole block even when the inner parse stops early or the
                            // type is unknown.
                            byte calcType = br.ReadByte();
                            var length = br.ReadInt();
                            var calcbytes = br.ReadBytes(length);

                            var calcBr = new ByteReader(calcbytes);
                            // Only the measure ids are kept from these blocks; the other bytes and
                            // floats are read only to reach the next field.
                            switch (calcType) {
                                case 161:
                                    calcBr.ReadByte();
                                    calcBr.ReadFloat();
                                    break;
                                case 162:
                                    calcBr.ReadByte();
                                    readMeasureField(calcBr);

                                    calcBr.ReadFloat();

                                    // An extra float follows only when it is marked 165.
                                    if (calcBr.PeekByte() == 165) {
                                        calcBr.ReadByte();
                                        calcBr.ReadFloat();
                                    }
                                    break;
                                case 163:
                                    calcBr.ReadByte();
                                    readMeasureField(calcBr);
                                    calcBr.ReadFloat();
                                    break;
                                case 164:
                                    calcBr.ReadUInt();
                                    calcBr.ReadString();
                                    calcBr.ReadString();
                                    // Measures listed here are read but not added to Values,
                                    // because addField is false.
                                    int count = calcBr.ReadInt();
                                    for (int i = 0; i < count; i++) {
                                        calcBr.ReadByte();
                                        readMeasureField(calcBr, false);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the layout that readFromBytes reads: type 100, the id, settings byte 1, then the
        /// two flag bytes and the sections.
        /// </summary>
        public override byte[] ToBytes() {
            var bw = new ByteWriter();

            // REQUEST_ID
            bw.writeByte(100);

            bw.writeLong(RequestId);

            // SETTINGS
            bw.writeByte(1);
            bw.writeByte(UseTopCount ? 1 : 0);

            if (FullQuery)
                bw.writeByte(1);
            else
                bw.writeByte(0);

            // Geo requests leave out rows entirely and send only the last column.
            if (Rows.Count > 0 && requestType != RequestType.Geo) {
                bw.writeByte(101);
                foreach (var s in Rows) {
                    writeSplitField(bw, s, fileVersion);
                }
            }
            if (Columns.Count > 0) {
                bw.writeByte(102);
                if (requestType == RequestType.Geo) {
                    var s = Columns[Columns.Count - 1];
                    writeSplitField(bw, s, fileVersion);
                } else {
                    foreach (var s in Columns) {
                        writeSplitField(bw, s, fileVersion);
                    }
                }
            }

            // Geo requests always ask for the latitude and longitude values instead of Values.
            if (requestType == RequestType.Geo) {
                bw.writeByte(103);
                bw.writeByte(150);
                bw.writeUInt(WelleLia.CubeBrowser.Structure.ValueField.Latitude.Id);
                bw.writeByte(150);
                bw.writeUInt(WelleLia.CubeBrowser.Structure.ValueField.Longitude.Id);
            } else if (Values.Count > 0) {
                bw.writeByte(103);
                foreach (var value in Values) {
                    bw.writeByte(150);
                    bw.writeUInt(value.Id);
                }
            }
            // Geo requests always write the filter header, even when no filters follow it.
            if (Filters.Count > 0 || requestType == RequestType.Geo) {
                bw.writeByte(104);
                foreach (var s in Filters) {
                    writeSplitField(bw, s, fileVersion);
                }
            }

            return bw.GetBytes();
        }

        /// <summary>
        /// Members are written only for a restricted field, each as 155 followed by its id; for
        /// example, members 7 and 9 give 150, id, 155, 7, 155, 9, with each id taking four bytes. A
        /// field with IncludeAll writes just its id.
        /// </summary>
        private void writeSplitField(ByteWriter bw, PackedSplitField s, byte fileVersion) {
            bw.writeByte(150);
            bw.writeUInt(s.Id);
            if (!s.IncludeAll) {
                foreach (PackedMemberField member in s.IncludedMembers) {
                    bw.writeByte(155);
                    bw.writeUInt(member.Id);
                }
            } 
        }
    }
}
