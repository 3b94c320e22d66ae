/*
 * Fixed binary message layouts that System.Runtime.InteropServices.Marshal can copy to and from
 * raw bytes. Each typed Packet_* struct puts the same 22-byte prefix (length, sequence number,
 * 16-byte checksum) in front of a message body, and each body starts with the 40-byte DC_HEAD.
 * Packet_read covers only that prefix, and PacketRes adds the first header field, so a reader can
 * learn the transaction code before choosing which full struct to marshal the bytes into. Every
 * struct uses sequential layout with Pack = 2, so no field is aligned past a 2-byte boundary, and
 * every ByValArray is stored inline at its SizeConst length.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace dropCopy
{
    // Packet for Download
    /*
     Output file record for the request received download request from Client
     This packet is sent in response to the “Client Heartbeat” message sent by the Trading System.
     */
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct Packet_Download
    {
        /// <summary>
        /// The prefix shared by the typed packets starts here: an Int16 at offset 0, then the Int32
        /// at offset 2 with no gap because Pack = 2, then the checksum from 6 to 22.
        /// </summary>
        public Int16 length;
        public int SequenceNumber;
        /// <summary>
        /// When a struct is marshaled out with Marshal.StructureToPtr, a ByValArray field must hold
        /// exactly SizeConst elements or the call throws. When bytes are read back in, the
        /// marshaler allocates the array at that length.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Checksum;
        /// <summary>
        /// The body starts at offset 22. With the 48-byte DC_MESSAGE_DOWNLOAD, the whole packet
        /// marshals to 70 bytes.
        /// </summary>
        public DC_MESSAGE_DOWNLOAD MessageData;
    }

    /// <summary>
    /// The download body is the 40-byte header followed by an 8-byte sequence field kept as raw
    /// bytes, 48 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct DC_MESSAGE_DOWNLOAD
    {
        /// <summary>
        /// UnmanagedType.Struct embeds the header inline at offset 0 of the body, the same place
        /// every other body here keeps it.
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        public DC_HEAD hd;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] SequenceNumber; //8 bytes
    }

    ////////////////////////////////////////////////////////

    // CM SIGN ON
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct Packet_SIGN_CM
    {
        public Int16 length;
        public int SequenceNumber;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Checksum;
        /// <summary>
        /// With the 276-byte CM sign-on body, this packet is 22 + 276 = 298 bytes.
        /// </summary>
        public DC_CM_SIGNON MessageData;
    }

    // Trade confirmation message for CM

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct Packet
    {
        public Int16 length;
        public int SequenceNumber;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Checksum;
        public object MessageData;
    };
    /// <summary>
    /// The cash-market trade confirmation marshals to 228 bytes. The one-byte reserved fields after
    /// the 5-byte broker number and after Series bring the running offset back to an even value, so
    /// Pack = 2 adds no padding and the per-field sizes add up exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct DC_CM_TRADE_CONFIRMATION
    {
        [MarshalAs(UnmanagedType.Struct)]
        public DC_HEAD hd; //40 Bytes
        public double ResponseOrderNumber;//8 Bytes
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] BrokerNumber;//5 Bytes
        /// <summary>
        /// The broker number ends at offset 53. This byte fills offset 53, so TraderNum starts on
        /// the even offset 54.
        /// </summary>
        public byte reserved;//1 Bytes 
        public int TraderNum;//4 Bytes
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] AccountNum; //10bytes
        public Int16 BuySell; //2 byte
        public int OriginalVol; //4 byte
        public int DisclosedVol;//4 byte
        public int RemainingVol;//4 byte
        public int DisclosedVolRemaining;//4 byte
        public int Price;//4 byte
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] ST_ORDER_FLAGS;//2 byte
        public int Gtd;//4 byte
        public int FillNumber; //4 byte
        public int FillQty;//4 byte
        public int FillPrice;//4 byte
        public int VolFilledToday;//4 byte
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] ActivityType;//2 byte
        public int ActivityTime;//4 byte
        /// <summary>
        /// This order number is a double here, while the FO and CD confirmations declare it as
        /// Int64. The eight bytes at this position are therefore read differently in the two
        /// families.
        /// </summary>
        public double OpOrderNumber;//8 byte
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] OpBrokerId;//5 byte
        /// <summary>
        /// Symbol and Series name the instrument in this layout. The FO layout carries Token and
        /// CONTRACT_INFO at this point instead.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] Symbol; //10 bytes
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Series; //2 bytes
        /// <summary>
        /// Series ends at offset 143. This byte keeps BookType, an Int16, on the even offset 144.
        /// </summary>
        public byte reserved1;//1 bytes
        public Int16 BookType;//2 bytes
        public int NewVolume;//4 bytes
        public Int16 ProClient;//2 bytes
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] PAN;//10 bytes
        public int AlgoID;//4 bytes
        public Int16 ReservedFiller;//2 bytes
        /// <summary>
        /// The 2-byte ReservedFiller ends at offset 168, so this Int64 starts there, followed by
        /// NnfField at 176 to 184.
        /// </summary>
        public Int64 LastActivityReference;//8 bytes
        public double NnfField;//8 bytes
        /// <summary>
        /// These trailing 44 bytes take the body from 184 to 228 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 44)]
        public byte[] reserved3;//44 bytes
    }
    /// <summary>
    /// MESSAGE FOR FO
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct Packet_SIGN
    {
        public Int16 length;
        public int SequenceNumber;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Checksum;
        /// <summary>
        /// With the 278-byte FO sign-on body, this packet is 22 + 278 = 300 bytes.
        /// </summary>
        public DC_FO_SIGNON_IN MessageData;
    }
    /// <summary>
    /// After the 22-byte prefix, the Int16 at offset 22 has the same position and type as
    /// DC_HEAD.TransactionCode in every typed packet. Marshaling the first 24 bytes of any such
    /// packet into this struct therefore yields its transaction code without knowing the body type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct PacketRes
    {
        public Int16 length;
        public int SequenceNumber;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Checksum;
        public Int16 TransactionCode;
    }
    //HEART BEAT MESSAGE
    /*This event is triggered at PRTY2 and PRTY3 Server. The packet is sent only if no other data has been 
     sent in last 15 seconds. If any data has been sent, the timer gets reset. */
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct Packet_Heart
    {
        public Int16 length;
        public int SequenceNumber;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Checksum;
        /// <summary>
        /// The heartbeat body is the bare header, so the whole packet is 22 + 40 = 62 bytes.
        /// </summary>
        public DC_HEAD MessageData;
    }
    /// <summary>
    /// This covers only the 22-byte prefix, enough to read the length, sequence number and checksum
    /// before the body is examined.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct Packet_read
    {
        public Int16 length;
        public int SequenceNumber;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Checksum;
    }
    /// <summary>
    /// The trailing comments give each field's size and the cumulative end offset. Pack = 2 lets
    /// the Int32 at offset 2 and the Int64 at offset 14 sit without padding, so the marshaled size
    /// is exactly the 40 bytes every body assumes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct DC_HEAD
    {
        public Int16 TransactionCode;             // 2        2
        public Int32 LogTime;                     // 4        6
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] AlphaChar;                  // 2        8 
        public Int32 UserID;                      // 4        12  
        public Int16 ErrorCode;                   // 2        14
        public Int64 TimeStamp;                   // 8        22
        /// <summary>
        /// The two 8-byte timestamps are kept as raw bytes. Only the Int64 before them is marshaled
        /// as a number.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] TimeStamp1;                 // 8        30
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] TimeStamp2;                 // 8        38
        public Int16 MessageLength;               // 2        40
    };
    /// <summary>
    /// This is 16 bytes: an Int64 then 8 raw bytes. That is the same shape as DC_HEAD's TimeStamp
    /// and TimeStamp1, which sit at offsets 14 to 30 of the header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct TimeStamp
    {
        public Int64 POS;                         //8 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] TimeStamp1;                 //8 bytes
    };

    /// <summary>
    /// The FO sign-on body is 40 + 4 + 8 + 12 + 4 + 38 + 5 + 119 + 48 = 278 bytes. No padding is
    /// added, because the only multi-byte field after the header is UserId at the even offset 40.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct DC_FO_SIGNON_IN
    {
        [MarshalAs(UnmanagedType.Struct)]
        public DC_HEAD hd;		// 40 bytes
        public Int32 UserId;		// 4 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Reserved; // 8 bytes
        /// <summary>
        /// The password here is 12 bytes, against 8 in the CM sign-on, with Reserved1 shrunk from 8
        /// to 4. Both sign-ons therefore still place Reserved2 at offset 68 and BrokerId at offset
        /// 106.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Password;		// 12 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Reserved1;	// 4 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 38)]
        public byte[] Reserved2;	// 38 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] BrokerId;	// 5 bytes
        /// <summary>
        /// This block is 119 bytes, against 117 in the CM sign-on. That accounts for the 2-byte
        /// size difference, 278 versus 276.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 119)]
        public byte[] Reserved3;	// 119 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Reserved4;	// 16 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Reserved5;	// 16 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Reserved6;	// 16 bytes
    };
    /// <summary>
    /// The CM sign-on body is 276 bytes. It matches the FO layout through BrokerId at offsets 106
    /// to 111 and differs in the password width and the reserved tail.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct DC_CM_SIGNON
    {
        [MarshalAs(UnmanagedType.Struct)]
        public DC_HEAD hd;                       // 40 bytes
        public Int32 UserId;                     // 4 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Reserved;                  // 8 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Password;                  // 8 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Reserved1;                 // 8 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 38)]
        public byte[] Reserved2;                 // 38 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] BrokerId;                   // 5 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 117)]
        public byte[] Reserved3;                 // 117 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Reserved4;                 // 16 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Reserved5;                 //16 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Reserved6;                 // 16 bytes
    };
    /// <summary>
    /// The error body is 40 + 12 + 128 = 180 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct DC_Error_Message
    {
        [MarshalAs(UnmanagedType.Struct)]
        public DC_HEAD hd;                       // 40 bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Reserved;                  // 12 bytes
        /// <summary>
        /// The message text is held as a raw byte array rather than a string, so no text decoding
        /// happens during marshaling.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] ErrorMessage;              // 128 bytes
    };
    /// <summary>
    /// The FO trade confirmation uses the same offsets as the CM confirmation up to the end of
    /// OpBrokerId, apart from the type of OpOrderNumber. After that it carries Token, a 28-byte
    /// CONTRACT_INFO, open/close flags, participant fields and a one-byte additional-flag struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct DC_FO_TRADE_CONFIRMATION
    {
        [MarshalAs(UnmanagedType.Struct)]
        public DC_HEAD hd;                     //40 bytes
        public double ResponseOrderNumber1;    //8 byte
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] BrokerId;                //5 bytes
        public byte Reserved;                  // 1 byte
        public Int32 TraderNum;                //4 byte
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] AccountNum;              //10 byte
        public Int16 BuySell;                  // 2 byte
        public Int32 OriginalVol;              // 4 byte
        public Int32 DisclosedVol;             // 4 byte
        public Int32 RemainingVol;             // 4 byte
        public Int32 DisclosedVolRemaining;    // 4 byte
        public Int32 Price;                    // 4 byte
        /// <summary>
        /// This wrapper holds the same 2 raw bytes that the CM confirmation keeps as a bare array,
        /// so the field occupies the same offsets, 90 to 92, in both layouts.
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        public ST_ORDER_FLAG STORDERFLAGS;     //2 byte
        public Int32 Gtd;                      // 4 byte
        public Int32 FillNumber;               // 4 byte
        public Int32 FillQty;                  // 4 byte
        public Int32 FillPrice;                // 4 byte
        public Int32 VolFilledToday;           // 4 byte
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] ActivityType;            // 2 byte
        public Int32 ActivityTime;             // 4 byte
        public Int64 OpOrderNumber;            // 8 byte
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] OpBrokerId;              // 5 byte
        public Int32 Token;                    // 4 byte
        [MarshalAs(UnmanagedType.Struct)]
        public CONTRACT_INFO SEC_INFO;         // 28 Bytes
        public byte OpenClose;                 // 1 byte
        public byte OldOpenClose;              // 1 byte
        public byte BookType;                  // 1 byte
        public Int32 NewVolume;                // 4 byte
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] OldAccountNumber;        // 10 byte
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Participant;             // 12 byte
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] OldParticipant;          // 12 byte
        /// <summary>
        /// This is a one-byte struct wrapping a single flag byte, embedded inline the same way as
        /// STORDERFLAGS.
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        public ADDITIONAL_ORDER_FLAG ADDITIONALORDERFLAG;  //1 byte
        public byte ReservedFiller;            // 1 bytes
        public byte GiveUpTrade;               // 1 byte
        public byte ReservedFiller2;           //1 byte
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] PAN;                     // 10 byte
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] OldPAN;                  // 10 byte
        public Int32 Algo_ID;                  // 4 Bytes
        public Int16 Algo_Category;            // 2 Bytes
        public Int64 LastActivityReference;    // 8 byte
        public double NnfField1;               // 8 Bytes
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 44)]
        public byte[] Reserved1;               // 44 byte
    };
    /// <summary>
    /// It wraps the 2 order-flag bytes as a raw array. No individual flag bits are decoded in these
    /// layouts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct ST_ORDER_FLAG
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] ST_ORDER_FLAGS;                   //2 bytes
    }
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct ADDITIONAL_ORDER_FLAG
    {
        public byte ADDITIONAL_ORDER_FLAGS;    // 1 byte
    }
    /// <summary>
    /// The contract block is 6 + 10 + 4 + 4 + 2 + 2 = 28 bytes. Its Int32 fields fall at offsets 16
    /// and 20 within the block, so no padding is added.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct CONTRACT_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] InstrumentName;          // 6 Bytes
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] Symbol;                  // 10 Bytes 
        public Int32 ExpiryDate;               // LONG DATE - DDMMMYYYY (Ex:23SEP2012)
        /// <summary>
        /// Per the scaling noted, a strike of 1850.50 is stored as 185050, and dividing by 100
        /// recovers it.
        /// </summary>
        public Int32 StrikePrice;              // (Strike Price * 100)
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] OptionType;              // 2 Bytes
        public Int16 CALevel;                  // 2 Bytes
    }
    /// <summary>
    /// A header-only body with the same bytes as Packet_Heart.MessageData.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct HEARTBEAT
    {
        [MarshalAsAttribute(UnmanagedType.Struct)]
        public DC_HEAD hd;
    };
    /// <summary>
    /// This has the same field types, order and marshaling attributes as DC_FO_TRADE_CONFIRMATION.
    /// Both therefore marshal to the same size and offsets, and the FO struct's size comments apply
    /// here field by field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct DC_CD_TRADE_CONFIRMATION
    {
        [MarshalAs(UnmanagedType.Struct)]
        public DC_HEAD hd;
        public double ResponseOrderNumber1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] BrokerId;
        public byte Reserved;
        public Int32 TraderNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] AccountNum;
        public Int16 BuySell;
        public Int32 OriginalVol;
        public Int32 DisclosedVol;
        public Int32 RemainingVol;
        public Int32 DisclosedVolRemaining;
        public Int32 Price;
        [MarshalAs(UnmanagedType.Struct)]
        public ST_ORDER_FLAG STORDERFLAGS;
        public Int32 Gtd;
        public Int32 FillNumber;
        public Int32 FillQty;
        public Int32 FillPrice;
        public Int32 VolFilledToday;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] ActivityType;
        public Int32 ActivityTime;
        public Int64 OpOrderNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] OpBrokerId;
        public Int32 Token;
        [MarshalAs(UnmanagedType.Struct)]
        public CONTRACT_INFO SEC_INFO;
        public byte OpenClose;
        public byte OldOpenClose;
        public byte BookType;
        public Int32 NewVolume;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] OldAccountNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Participant;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] OldParticipant;
        [MarshalAs(UnmanagedType.Struct)]
        public ADDITIONAL_ORDER_FLAG ADDITIONALORDERFLAG;
        public byte ReservedFiller;
        public byte GiveUpTrade;
        public byte ReservedFiller2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] PAN;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] OldPAN;
        public Int32 Algo_ID;
        public Int16 Algo_Category;
        public Int64 LastActivityReference;
        public double NnfField1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 44)]
        public byte[] Reserved1;
    };
}
