/*
 * Serializes values into a growing byte list or reads them back from a byte array, with one flag
 * choosing the direction so that the same sequence of Serialize calls both encodes and decodes. A
 * sender builds a stream with the public constructor, writes values and takes the bytes with
 * ToArray. A receiver gets a read-mode stream over those bytes, plus the network used to resolve
 * players and view IDs. Reads advance a cursor, so values must be read in exactly the order and
 * types they were written. Fixed-size values use BitConverter, while strings, byte arrays and
 * nested streams carry an Int32 length prefix where -1 means null.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NetworkLib.Base;

namespace NetworkLib
{
    /// <summary>
    /// ─────────────────────────────<br/>
    /// 자주 사용하는 함수<br/>
    /// ─────────────────────────────────────────<br/>
    /// void changeReadWrite( MyNetwork network )<br/>
    ///  Read Write 의 타입을 변경합니다.<br/>
    /// <br/>
    /// void readByteClear()<br/>
    ///  이미 읽은 기록이 있는 경우 초기화시켜 다시 읽을 수 있도록 합니다.<br/>
    /// </summary>
    public class MyByteStream
    {

        /// <summary>
        /// True while the stream appends to writeData, false while it reads from readData at
        /// currentByte; every Serialize overload branches on it.
        /// </summary>
        private bool write = false;

        /// <summary>
        /// Write buffer; it stays null in a stream built from incoming bytes until changeReadWrite
        /// switches that stream to writing.
        /// </summary>
        private List<byte> writeData;
        /// <summary>
        /// Read buffer; it stays null in a stream built by the public constructor until the first
        /// switch to reading.
        /// </summary>
        byte[] readData;
        /// <summary>
        /// Read cursor, the index of the next unread byte in readData; writing never moves it.
        /// </summary>
        int currentByte;

        /// <summary>
        /// Network passed to MyNetworkViewID.equalCreate and BasePlayer.Find when reading, and
        /// handed on to nested streams; it stays null in a stream built by the public constructor
        /// until changeReadWrite supplies one.
        /// </summary>
        MyNetwork network;

        public MyByteStream()
        {
            write = true;
            writeData = new List<byte>();
        }

        /// <summary>
        /// Used for received data: reading starts at byte 0 of incomingData, which is kept by
        /// reference rather than copied.
        /// </summary>
        internal MyByteStream(byte[] incomingData, MyNetwork network)
        {
            write = false;
            readData = incomingData;
            this.network = network;
        }

        /// <summary>
        /// Flips direction. Going to reading snapshots the written bytes into a new array and
        /// stores the network, but the cursor is not reset, so call readByteClear to start from
        /// byte 0 if the stream was read before. Going to writing copies the read bytes into a new
        /// list, so later writes append after them, and the network argument is ignored.
        /// </summary>
        public void changeReadWrite( MyNetwork network)
        {
            write = !write;

            if ( write == false )
            {
                readData = writeData.ToArray();
                this.network = network;
            }
            else
            {
                writeData = new List<byte>( readData );
            }
        }

        /// <summary>
        /// Rewinds the cursor to the first byte so the same data can be read again; written data is
        /// untouched.
        /// </summary>
        public void readByteClear()
        {
            currentByte = 0;
        }

        public bool isWriting
        {
            get
            {
                return write;
            }
        }

        public bool isReading
        {
            get
            {
                return !write;
            }
        }

        /// <summary>
        /// While writing this returns a fresh array copied from the list; while reading it returns
        /// the read buffer itself, so changes to that array alter this stream's data.
        /// </summary>
        internal byte[] ToArray()
        {
            if( isWriting )
            {
                return writeData.ToArray();
            }
            else
            {
                return readData;
            }
        }

        /// <summary>
        /// Boxed dispatch for RPC parameters: each type tag unboxes value when writing, calls the
        /// matching typed overload and boxes the result back into value. When reading, value types
        /// start from a default (false, 0, the character '0', identity or zero vectors), and that
        /// default comes back if too few bytes remain. A tag not handled here leaves value as it is
        /// and touches no bytes.
        /// </summary>
        internal void Serialize( ref object value, RPCparamType type)
        {
            if( type == RPCparamType.boolT)
            {
                bool getValue = false;

                if( isWriting )
                {
                    getValue = (bool)value;
                }

                this.Serialize( ref getValue );
                value = getValue;
            }

            else if(type == RPCparamType.byteT )
            {
                byte getValue = 0;

                if (isWriting)
                {
                    getValue = (byte)value;
                }

                this.Serialize( ref getValue );
                value = getValue;
            }

            else if(type == RPCparamType.charT )
            {
                // The default is the character '0', not the null character, so a short read of a
                // char yields '0'.
                char getValue = '0';

                if (isWriting)
                {
                    getValue = (char)value;
                }

                this.Serialize( ref getValue );
                value = getValue;
            }

            else if(type == RPCparamType.shortT )
            {
                short getValue = 0;

                if (isWriting)
                {
                    getValue = (short)value;
                }

                this.Serialize( ref getValue );
                value = getValue;
            }

            else if(type == RPCparamType.intT )
            {
                int getValue = 0;

                if (isWriting)
                {
                    getValue = (int)value;
                }

                this.Serialize( ref getValue );
                value = getValue;
            }

            else if(type == RPCparamType.floatT )
            {
                float getValue = 0;

                if (isWriting)
                {
                    getValue = (float)value;
                }

                this.Serialize( ref getValue );
                value = getValue;
            }

            else if( type == RPCparamType.doubleT )
            {
                double getValue = 0;

                if (isWriting)
                {
                    getValue = (double)value;
                }

                this.Serialize( ref getValue );
                value = getValue;
            }

            else if(type == RPCparamType.QuaternionT )
            {
                Quaternion getValue = Quaternion.identity;

                if( isWriting )
                {
                    getValue = (Quaternion)value;
                }

                this.Serialize( ref getValue );
                value = getValue;
            }

            else if(type == RPCparamType.Vector2T )
            {
                Vector2 getValue = Vector2.zero;

                if( isWriting )
                {
                    getValue = (Vector2)value;
                }

                this.Serialize( ref getValue );
                value = getValue;
            }

            else if(type == RPCparamType.Vector3T)
            {
                Vector3 getValue = Vector3.zero;

                if (isWriting)
                {
                    getValue = (Vector3)value;
                }

                this.Serialize(ref getValue);
                value = getValue;
            }

            else if(type == RPCparamType.stringT )
            {
                // Reference types are cast straight from value, so null passes through on both
                // sides; when reading, the incoming value is kept if the overload reads nothing.
                string getValue = (string)value;

                this.Serialize( ref getValue );
                value = getValue;
            }

            else if(type == RPCparamType.MyNetworkPlayerT )
            {
                INetworkPlayer getValue = (INetworkPlayer)value;

                this.Serialize( ref getValue );
                value = getValue;
            }

            else if(type == RPCparamType.byteArrayT )
            {
                byte[] getValue = (byte[])value;

                this.Serialize( ref getValue );
                value = getValue;
            }

            else if(type == RPCparamType.MyByteStreamT )
            {
                MyByteStream getValue = (MyByteStream)value;

                this.Serialize( ref getValue );
                value = getValue;
            }

            else if(type == RPCparamType.MyNetworkViewIDT)
            {
                MyNetworkViewID getValue = (MyNetworkViewID)value;

                this.Serialize( ref getValue );
                value = getValue;
            }
        }

        /// <summary>
        /// Raw single byte, with no conversion.
        /// </summary>
        internal void Serialize(ref byte value)
        {
            if (write)
            {

                writeData.Add(value);
            }

            else
            {
                int getByte = 1;

                // Passes only when at least getByte bytes remain after the cursor; otherwise value
                // and cursor stay unchanged. Each fixed-size reader below uses the same test.
                if (readData.Length > currentByte + getByte - 1)
                {
                    value = readData[currentByte];
                    currentByte += getByte;
                }
            }
        }

        public void Serialize(ref bool value)
        {
            if (write)
            {
                // A bool encodes to one byte; all BitConverter values in this class use the
                // running machine's byte order, so both ends must share it.
                var value2 = System.BitConverter.GetBytes( value );
                writeData.AddRange( value2 );
            }

            else
            {
                int getByte = 1;

                if (readData.Length > currentByte + getByte - 1)
                {
                    // ToBoolean treats any nonzero byte as true.
                    value = System.BitConverter.ToBoolean( readData, currentByte );
                    currentByte += getByte;
                }
            }
        }

        public void Serialize(ref int value)
        {
            if (write)
            {
                var value2 = System.BitConverter.GetBytes( value );
                writeData.AddRange( value2 );
            }

            else
            {
                // Example: with 6 bytes and the cursor at 3, the test is 6 > 3 + 4 - 1 = 6, which
                // fails, so value keeps what it held and the cursor stays at 3.
                int getByte = 4;

                if (readData.Length > currentByte + getByte - 1)
                {
                    value = System.BitConverter.ToInt32( readData, currentByte );
                    currentByte += getByte;
                }
            }
        }

        public void Serialize(ref char value)
        {
            if (write)
            {
                // A char is written as one two-byte UTF-16 code unit.
                var value2 = System.BitConverter.GetBytes( value );
                writeData.AddRange( value2 );
            }

            else
            {

                int getByte = 2;

                if (readData.Length > currentByte + getByte - 1)
                {
                    value = System.BitConverter.ToChar( readData, currentByte );
                    currentByte += getByte;
                }
            }
        }

        public void Serialize(ref short value)
        {
            if (write)
            {
                var value2 = System.BitConverter.GetBytes( value );
                writeData.AddRange( value2 );
            }

            else
            {
                int getByte = 2;

                if (readData.Length > currentByte + getByte - 1)
                {
                    value = System.BitConverter.ToInt16( readData, currentByte );
                    currentByte += getByte;
                }
            }
        }

        public void Serialize(ref float value)
        {
            if (write)
            {
                var value2 = System.BitConverter.GetBytes( value );
                writeData.AddRange( value2 );
            }

            else
            {
                int getByte = 4;

                if (readData.Length > currentByte + getByte - 1)
                {
                    value = System.BitConverter.ToSingle( readData, currentByte );
                    currentByte += getByte;
                }
            }
        }

        public void Serialize(ref double value)
        {
            if (write)
            {
                var value2 = System.BitConverter.GetBytes( value );
                writeData.AddRange( value2 );
            }

            else
            {
                // A double takes eight bytes.
                int getByte = 8;

                if (readData.Length > currentByte + getByte - 1)
                {
                    value = System.BitConverter.ToDouble( readData, currentByte );
                    currentByte += getByte;
                }
            }
        }

        /// <summary>
        /// Three floats in the order x, y, z, 12 bytes in all; both branches are the same because
        /// each float call picks the direction itself.
        /// </summary>
        public void Serialize(ref Vector3 value)
        {
            if (write)
            {
                Serialize( ref value.x );
                Serialize( ref value.y );
                Serialize( ref value.z );
            }

            else
            {
                Serialize( ref value.x );
                Serialize( ref value.y );
                Serialize( ref value.z );
            }
        }

        /// <summary>
        /// Two floats, x then y, 8 bytes in all.
        /// </summary>
        public void Serialize(ref Vector2 value)
        {
            if (write)
            {
                Serialize( ref value.x );
                Serialize( ref value.y );
            }

            else
            {
                Serialize( ref value.x );
                Serialize( ref value.y );
            }
        }

        /// <summary>
        /// Four floats in the order w, x, y, z, 16 bytes in all; the reader depends on this order.
        /// </summary>
        public void Serialize(ref Quaternion value)
        {
            if (write)
            {
                Serialize( ref value.w );
                Serialize( ref value.x );
                Serialize( ref value.y );
                Serialize( ref value.z );
            }

            else
            {
                Serialize( ref value.w );
                Serialize( ref value.x );
                Serialize( ref value.y );
                Serialize( ref value.z );
            }
        }

        /// <summary>
        /// Encodes an Int32 byte count followed by UTF-16 little-endian bytes, or a count of -1 for
        /// null. For "ab" that is the count 4 and then four bytes, eight bytes in total.
        /// </summary>
        public void Serialize(ref string value)
        {
            if (write)
            {
                if (value != null)
                {
                    var value2 = System.Text.Encoding.Unicode.GetBytes( value );

                    int length = value2.Length;

                    Serialize( ref length );

                    writeData.AddRange( value2 );
                }

                else
                {
                    int v = -1;
                    Serialize( ref v );
                }
            }

            else
            {
                // Reading needs at least one unread byte, or value stays unchanged. If fewer than
                // four bytes remain, the length read leaves length at 0, which yields an empty
                // string.
                if (readData.Length > currentByte)
                {
                    int length = 0;
                    Serialize( ref length );

                    // -1 is the null marker written above.
                    if (length == -1)
                    {
                        value = null;
                        return;
                    }

                    // The payload must fit in the bytes left after the length prefix; otherwise
                    // value stays unchanged while the cursor has already moved past the prefix.
                    if (length >= 0 && length <= readData.Length - currentByte)
                    {
                        byte[] getBytes = new byte[length];
                        System.Array.Copy( readData, currentByte, getBytes, 0, length );

                        value = System.Text.Encoding.Unicode.GetString( getBytes );

                        currentByte += length;

                    }
                    else
                    {
                        // Only positive lengths that do not fit are logged; other negative lengths
                        // are skipped without a message.
                        if (length > 0)
                        {
                            Debug.Log( "Can't get string. serialize order ?" );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Written as two Int32s, the internal ID and then the owner's player ID, eight bytes in
        /// all. A null view ID writes -1 for both, and a view ID with no owner writes -1 as the
        /// player ID.
        /// </summary>
        internal void Serialize(ref MyNetworkViewID value)
        {
            if (write)
            {
                int internalID = -1;
                int playerID = -1;

                if( value != null )
                {
                    internalID = value.getInternalID();

                    if( value.owner != null )
                    {
                        playerID = value.owner.ID;
                    }
                }

                Serialize( ref internalID );
                Serialize( ref playerID );
            }

            else
            {
                if (readData.Length > currentByte)
                {
                    int internalID = -1;
                    int playerID = -1;

                    Serialize( ref internalID );
                    Serialize( ref playerID );

                    // Any negative internal ID decodes to null; otherwise both IDs and this
                    // stream's network go to MyNetworkViewID.equalCreate.
                    if ( internalID < 0 )
                    {
                        value = null;
                    }
                    else
                    {
                        value = MyNetworkViewID.equalCreate( internalID, playerID, network );
                    }
                }
            }
        }

        /// <summary>
        /// Written as the player's Int32 ID, or -1 for null.
        /// </summary>
        public void Serialize(ref INetworkPlayer value)
        {
            if (write)
            {
                int playerID = -1;

                if( value != null )
                {
                    playerID = value.ID;
                }

                Serialize( ref playerID );
            }

            else
            {
                if (readData.Length > currentByte)
                {
                    int playerID = -1;

                    Serialize( ref playerID );

                    // Only IDs below -1 give null here; -1 itself goes to BasePlayer.Find with the
                    // network, so what a null player reads back as depends on that lookup.
                    if (playerID < -1)
                    {
                        value = null;
                    }
                    else
                    {
                        value = BasePlayer.Find(playerID, network);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same length-prefixed layout as strings, with the raw bytes as payload and -1
        /// for null.
        /// </summary>
        internal void Serialize(ref byte[] value)
        {
            if (write)
            {
                if (value != null)
                {
                    int length = value.Length;

                    Serialize( ref length );

                    writeData.AddRange( value );

                }
                else
                {
                    int v = -1;
                    Serialize( ref v );
                }
            }

            else
            {
                if (readData.Length > currentByte)
                {
                    int length = 0;

                    Serialize( ref length );

                    if ( length == -1)
                    {
                        value = null;
                        return;
                    }


                    if (length >= 0 && length <= readData.Length - currentByte)
                    {
                        // The bytes are copied out, so the result does not share memory with the
                        // read buffer.
                        byte[] getBytes = new byte[length];
                        System.Array.Copy( readData, currentByte, getBytes, 0, length );

                        value = getBytes;

                        currentByte += length;

                    }
                    else
                    {
                        if(length > 0)
                        {
                            Debug.Log( "Can't get ByteArray. serialize order ?" );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nests a whole stream as a length-prefixed byte block taken from the inner stream's
        /// ToArray, so its data is used whether that stream is writing or reading.
        /// </summary>
        internal void Serialize( ref MyByteStream value)
        {
            if (write)
            {
                if (value != null)
                {
                    byte[] getValues = value.ToArray();

                    int length = getValues.Length;

                    Serialize( ref length );

                    writeData.AddRange( getValues );

                }
                else
                {
                    int v = -1;
                    Serialize( ref v );
                }
            }

            else
            {
                if (readData.Length > currentByte)
                {
                    int length = 0;

                    Serialize( ref length );

                    if ( length == -1)
                    {
                        value = null;
                        return;
                    }

                    if (length >= 0 && length <= readData.Length - currentByte)
                    {
                        byte[] getBytes = new byte[length];
                        System.Array.Copy( readData, currentByte, getBytes, 0, length );

                        // The result is a new read-mode stream that starts at its first byte and
                        // shares this stream's network.
                        value = new MyByteStream( getBytes, network );

                        currentByte += length;

                    }
                    else
                    {
                        if( length > 0)
                        {
                          Debug.Log( "Can't get MyByteStream. serialize order" );
                        }
                    }
                }
            }
        }
    }
}
