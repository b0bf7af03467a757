/*
 * Serializes a table result tied to a request. The layout is a type byte, a zero security level,
 * the 64-bit request id, the column and then the row header dimensions, and finally width, height
 * and one float per cell. The private constructor creates the DataTable, so both public
 * constructors have one to fill, and fromBytes mirrors ToBytes field for field. Each dimension is
 * a list of axes, one per header level, and each axis position carries an item id plus its spans
 * along and across the axis.
 */
using System;
using System.Text;
using WelleLia.CubeBrowser.Data;

namespace WelleLia.CubeBrowser.Package
{
    public class TableDataPackage : CubePackage
    {
        public DataTable DataTable { get; private set; }

        public Int64 RequestId { get; private set; }

        private TableDataPackage()
            : base()
        {
            this.DataTable = new DataTable();
        }

        public TableDataPackage(Int64 requestId)
            : this()
        {
            this.RequestId = requestId;
        }

        public TableDataPackage(Byte[] buffer)
            : this()
        {
            fromBytes(buffer);
        }

        private void readDimension(ByteReader br, DataDimension<UInt32, UInt32> dim)
        {// Read axis
            // A missing axis tag means the reader is misaligned, so parsing stops with an
            // exception instead of reading garbage.
            if ( br.ReadByte () != (Byte)EPackageComponent.Axis ) throw new Exception("Corrupt TableDataPackage");

            Int32 axesCount = br.ReadInt();

            for (Int32 ai = 0; ai < axesCount; ai++)
            {// Read axis
                PackedField axisItem = new PackedField ( br.ReadUInt() );

                Int32 axisLength = br.ReadInt();

                DataAxis axis = new DataAxis();
                axis.Item = axisItem.Id;

                for (Int32 i = 0; i < axisLength; i++)
                {// Read axis position
                    // Before each position is added, empty slots are inserted while the next index
                    // is still covered by a header from an earlier axis. After the last position,
                    // the same fill pads the axis out to every index the earlier axes still cover.
                    // These empty slots come from the spans above, not from the buffer.
                    DataAxisItem p = new DataAxisItem();

                    p.Item = br.ReadUInt();
                    p.SpanAlong = br.ReadInt();
                    p.SpanAcross = br.ReadInt();

                    while (isSpannedAcross(dim, axis.Length)) axis.InsertEmpty(axis.Length);
                    axis.Add(p);
                }
                while (isSpannedAcross(dim, axis.Length)) axis.InsertEmpty(axis.Length);
                
				// The axis is added only after its positions are read, so isSpannedAcross treats
				// AxisList.Count as the level currently being filled.
				dim.AxisList.Add ( axis );
            }
        }

        /// <summary>
        /// Example: if the level-0 header at index 2 has SpanAcross 2, then while level 1 is read
        /// at index 2 the check 0 + 2 &gt; 1 holds and an empty slot goes in, but at level 2 the
        /// check 0 + 2 &gt; 2 fails. The &amp;&amp; order means AxisList[0] is read only when at
        /// least one axis exists, and any index past the top axis ends the check.
        /// </summary>
        private static Boolean isSpannedAcross(DataDimension<UInt32, UInt32> dim, Int32 index)
        {// Is the position, at the level being read, left empty by a header of a level above
            Int32 level = dim.AxisList.Count;
            for (Int32 l = 0; l < level && index < dim.AxisList[0].Length; l++)
            {
                var item = dim.AxisList[l].GetByIndex(index);
                if (item != null && l + item.SpanAcross > level) return true;
            }
            return false;
        }

        private void writeDimension(DataDimension<UInt32, UInt32> dim, ByteWriter bw)
        {// Write axis
            bw.writeByte((Byte)EPackageComponent.Axis);
            bw.writeInt(dim.AxisList.Count);
            foreach (var axis in dim.AxisList)
            {
                bw.writeUInt(axis.Item);
                bw.writeInt(axis.Count);
                foreach (var pos in axis)
                {
                    bw.writeUInt(pos.Item);
                    bw.writeInt(pos.SpanAlong);
                    bw.writeInt(pos.SpanAcross);
                }
            }
        }

        public override byte[] ToBytes()
        {
            var bw = new ByteWriter();

            bw.writeByte((Byte)EPackageType.Table);
            bw.writeByte(0); // package security level

            bw.writeLong(this.RequestId);

            writeDimension(this.DataTable.ColDim, bw);
            writeDimension(this.DataTable.RowDim, bw);

            Int32 width = this.DataTable.Width;
            Int32 height = this.DataTable.Height;

            bw.writeInt(width);
            bw.writeInt(height);

            // Cells are written column by column, with x outer and y inner, and fromBytes reads
            // them in the same order, so both loops must change together.
            for (Int32 x = 0; x < width; x++)
            {
                for (Int32 y = 0; y < height; y++)
                {
                    bw.writeFloat(this.DataTable[x, y]);
                }
            }

            return bw.GetBytes();
        }


        public void fromBytes(Byte[] buffer)
        {
            var br = new ByteReader(buffer);

            br.ReadByte(); // Skip type
            br.ReadByte(); // Skip level

            this.RequestId = br.ReadLong();

            // The column dimension comes before the row dimension, matching the order in ToBytes.
            readDimension(br, this.DataTable.ColDim);
            readDimension(br, this.DataTable.RowDim);

            Int32 width, height;
            width = br.ReadInt();
            height = br.ReadInt();
            
            for (Int32 x = 0; x < width; x++)
            {
                for (Int32 y = 0; y < height; y++)
                {
                    this.DataTable[x, y] = br.ReadFloat();
                }
            }
        }
    }
}
