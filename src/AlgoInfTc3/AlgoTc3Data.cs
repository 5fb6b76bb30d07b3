/*
 * Holds per-device identification state for the TC3 algorithm: a back-reference to the owning
 * AlgoTc3, a 1 KB info buffer, a UID buffer and four 32-bit identifiers. Init must run before
 * Reset or any buffer use, because the constructor leaves both arrays null.
 */
using System;
using AlgoDapDesignInfAurix;

namespace AlgoInfTc3
{
    public class AlgoTc3Data
    {
        public AlgoTc3 Ref;                // Ref of AlgoTc3 Base Class

        public AlgoTc3Data() // Constructor
        {
            IsInitialized = false;
            Ref = null;
        }
        public bool IsInitialized{get; set;} //  Instance Of AlgoTc3Data Class is initialized (via constructor) or not

        public byte[] InfoBuffer{get; set;}
        public byte[] Uid { get; set; }
        public uint JtagId { get; set; }
        public uint ManId { get; set; }
        public uint ChipId { get; set; }
        public uint DbgId { get; set; }

        // ============================================================================ Functions ==============================================================================

        public void Init(AlgoTc3 classRef) //initializing data members 
        {
            this.Ref = classRef;
            InfoBuffer = new byte[AlgoDapDesignAurix.MB_DATA_BUFFER_MAX_SIZE_1KB];
            Uid = new byte[Tc3Const.UID_LENGTH];
            // Reset runs only after both arrays exist. Calling Reset directly after construction
            // makes Array.Clear throw ArgumentNullException.
            Reset();
            IsInitialized = true;
        }

         // clearing or reinitializing data member values
        public void Reset()  
        {
            Array.Clear(InfoBuffer, 0, InfoBuffer.Length);
            Array.Clear(Uid, 0, Uid.Length);
            JtagId = 0;
            ManId = 0;
            ChipId = 0;
            DbgId = 0;
        }
    }
}
