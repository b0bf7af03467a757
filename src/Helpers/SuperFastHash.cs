/*
 * Computes a 32-bit hash of a byte array. The length seeds the hash, each 4-byte block is mixed in
 * as two 16-bit halves, and the last 1 to 3 bytes get their own mixing. A final sequence of shifts
 * then spreads the bits. An empty array returns 0.
 */
using System;

namespace WelleLia.CubeBrowser.Helpers
{
    public class SuperFastHash
    {
        public UInt32 Hash( Byte[] dataToHash )
        {
            int length = dataToHash.Length;
            if ( length == 0 ) { return 0; }
            UInt32 hash = Convert.ToUInt32( length );
            int remainingBytes = length & 3;        // mod 4
            int numberOfLoops = length >> 2;        // div 4
            int currentIndex = 0;
            while (numberOfLoops > 0)
            {
                // BitConverter reads 16-bit values in the platform's byte order, so results can
                // differ between little-endian and big-endian machines.
                hash += BitConverter.ToUInt16( dataToHash, currentIndex );
                UInt32 tmp = ( UInt32 )( ( BitConverter.ToUInt16( dataToHash, currentIndex + 2 ) << 11 ) ^ hash );
                hash = ( hash << 16 ) ^ tmp;

                // Following line has undefined behavior in C ( hash >> 11 )
                // Actually it is the same as hash += (($hash >> 11) & 4294967295);   
                hash += ( hash >> 11 );

                currentIndex += 4;
                numberOfLoops--;
            }

            /* Handle end cases */
            switch ( remainingBytes )
            {
                // Example: 7 bytes run the block loop once and end here with 3 bytes left. All
                // arithmetic on the UInt32 wraps modulo 2^32.
                case 3:
                    hash += BitConverter.ToUInt16( dataToHash, currentIndex );
                    hash ^= ( hash << 16 );
                    hash ^= ((UInt32)dataToHash[currentIndex + 2]) << 18;
                    hash += ( hash >> 11 );
                    break;
                case 2:
                    hash += BitConverter.ToUInt16( dataToHash, currentIndex );
                    hash ^= ( hash << 11 );
                    hash += ( hash >> 17 );
                    break;
                case 1:
                    hash += dataToHash[currentIndex];
                    hash ^= ( hash << 10 );
                    hash += ( hash >> 1 );
                    break;
            }

            /* Force "avalanching" of final 127 bits */
            hash ^= ( hash << 3 );
            hash += ( hash >> 5 );
            hash ^= ( hash << 4 );
            hash += ( hash >> 17 );
            hash ^= ( hash << 25 );
            hash += ( hash >> 6 );
            return hash;
        }
    }
}
