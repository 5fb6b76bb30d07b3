/*
 * Gathers the fixed numbers the TC3 code works with: sector and page sizes, flash configuration
 * register values and offsets, PFLASH, DFLASH and UCB start addresses, UCB confirmation codes and
 * identifiers, CPU SFR base addresses, and byte offsets into a status buffer. Tc3Helper uses
 * UCB_SECTOR_SIZE, UCB_CONFIRMATION_CODE_OFFSET and the two confirmation codes to test and build
 * UCB blocks. The other values are plain constants with no logic of their own.
 */
namespace AlgoInfTc3
{
    public static class Tc3Const
    {
        public const uint DAP_IOINFO_IF_LCK_MASK = 0x80;
        public const uint TEST_PASS_MARKER = 0x80658383;
        /// <summary>
        /// Sizes are in bytes: a PFLASH sector is 0x4000 (16384), a DFLASH sector 0x1000 (4096) and
        /// a UCB sector 0x200 (512). The UCB size is also the spacing between consecutive UCB start
        /// addresses below.
        /// </summary>
        public const uint PFLASH_SECTOR_SIZE = 0x4000;
        public const uint DFLASH_SECTOR_SIZE = 0x1000;
        public const uint UCB_SECTOR_SIZE = 0x200;

        /// <summary>
        /// Pages are 0x20 (32) bytes in PFLASH and 8 bytes in DFLASH, so one sector of either holds
        /// 512 pages.
        /// </summary>
        public const uint PFLASH_PAGE_SIZE = 0x20;
        public const uint DFLASH_PAGE_SIZE = 0x8;

        //newTC3xx
        public const uint HF_PCONTROL_ADDR = 0xF8040064;
        public const uint HF_PCONTROL_PR3V_MASK = 0x30000;
        /// <summary>
        /// The PR5V mask includes every bit of the PR3V mask (0x30000) plus bits 30 and 31.
        /// </summary>
        public const uint HF_PCONTROL_PR5V_MASK = 0xc0030000;


        public const uint FLASHCON1_OFFSET = 0x1104;
        public const uint FLASHCON2_OFFSET = 0x1108;
        public const uint FLASHCON1_VAL_DEFAULT = 0x02020000;
        public const uint FLASHCON1_VAL_MASKUECC = 0x02010000;
        public const uint FLASHCON2_VAL_DEFAULT = 0xAA020A0A;
        public const uint FLASHCON2_VAL_ECCCORDIS = 0xAA020A05;
        public const uint FLASHCON2_VAL_MARGIN_1 = 0xAA02050A;
        public const uint FLASHCON2_VAL_MARGIN_0 = 0xAA02060A;
        public const byte FLASH_BLANKSTATE = 0x00;
        // newTC3xx
        // Memory Map PFlash
        public const uint PFLASH0_START_ADDRESS = 0xA0000000;
        /// <summary>
        /// PFLASH banks start 0x300000 apart, from 0xA0000000 for bank 0 to 0xA0F00000 for bank 5.
        /// </summary>
        public const uint PFLASH1_START_ADDRESS = 0xA0300000;
        public const uint PFLASH2_START_ADDRESS = 0xA0600000;
        public const uint PFLASH3_START_ADDRESS = 0xA0900000;
        public const uint PFLASH4_START_ADDRESS = 0xA0C00000;
        public const uint PFLASH5_START_ADDRESS = 0xA0F00000;

        /// <summary>
        /// ANDing with this mask clears only bit 29, e.g. 0xA0300000 becomes 0x80300000.
        /// </summary>
        public const uint PFLASH_CACHED_MASK = 0xDFFFFFFF;
        /// <summary>
        /// Keeps bits 20 to 23 of an address, e.g. 0xA0300000 gives 0x00300000, the offset of
        /// PFLASH1 from PFLASH0.
        /// </summary>
        public const uint PFLASH_BANK_MASK = 0x00f00000;

        // Memory Map DFlash
        public const uint DFLASH_ADDRESS_MASK = 0xfff00000;
        public const uint DFLASH0_START_ADDRESS = 0xAF000000;
        public const uint DFLASH1_START_ADDRESS = 0xAFC00000;

        // Memory Map UCB
        public const uint DFLASH0_UCB_START_ADDRESS = 0xAF400000;
        //Original not modified UCB
        public const uint UCB_BMHD0_ORIG_START_ADDRESS = 0xAF400000;    // BMHD0 AF400000 
        /// <summary>
        /// Each BMHD entry starts one UCB_SECTOR_SIZE (0x200) past the previous one.
        /// </summary>
        public const uint UCB_BMHD1_ORIG_START_ADDRESS = 0xAF400200;    // BMHD1 AF400200 
        public const uint UCB_BMHD2_ORIG_START_ADDRESS = 0xAF400400;    // BMHD2 AF400400 
        public const uint UCB_BMHD3_ORIG_START_ADDRESS = 0xAF400600;    // BMHD3 AF400600 

        //Modified UCB
        public const uint UCB_BMHD0_COPY_START_ADDRESS = 0xAF401000;    // BMHD0 
        /// <summary>
        /// Each copy sits 0x1000 above its original, e.g. BMHD1 0xAF400200 maps to 0xAF401200; the
        /// same 0x1000 step holds between the other ORIG and COPY groups below.
        /// </summary>
        public const uint UCB_BMHD1_COPY_START_ADDRESS = 0xAF401200;    // BMHD1 
        public const uint UCB_BMHD2_COPY_START_ADDRESS = 0xAF401400;    // BMHD2 
        public const uint UCB_BMHD3_COPY_START_ADDRESS = 0xAF401600;    // BMHD3 

        public const uint UCB_PFLASH_ORIG_START_ADDRESS = 0xAF402000;
        public const uint UCB_DFLASH_ORIG_START_ADDRESS = 0xAF402200;
        public const uint UCB_DBG_ORIG_START_ADDRESS = 0xAF402400;
        public const uint UCB_HSM_ORIG_START_ADDRESS = 0xAF402600;
        public const uint UCB_HSMCOTP0_ORIG_START_ADDRESS = 0xAF402800;
        public const uint UCB_HSMCOTP1_ORIG_START_ADDRESS = 0xAF402A00;
        public const uint UCB_ECPRIO_ORIG_START_ADDRESS = 0xAF402C00;
        /// <summary>
        /// The eight UCBs from PFLASH to SWAP fill 0xAF402000 up to 0xAF403000, exactly where the
        /// copies begin.
        /// </summary>
        public const uint UCB_SWAP_ORIG_START_ADDRESS = 0xAF402E00;

        //Modified UCB
        public const uint UCB_PFLASH_COPY_START_ADDRESS = 0xAF403000;
        public const uint UCB_DFLASH_COPY_START_ADDRESS = 0xAF403200;
        public const uint UCB_DBG_COPY_START_ADDRESS = 0xAF403400;
        public const uint UCB_HSM_COPY_START_ADDRESS = 0xAF403600;
        public const uint UCB_HSMCOTP0_COPY_START_ADDRESS = 0xAF403800;
        public const uint UCB_HSMCOTP1_COPY_START_ADDRESS = 0xAF403A00;
        public const uint UCB_ECPRIO_COPY_START_ADDRESS = 0xAF403C00;
        public const uint UCB_SWAP_COPY_START_ADDRESS = 0xAF403E00;


        //Original not modified UCB
        public const uint UCB_OTP0_ORIG_START_ADDRESS = 0xAF404000;
        public const uint UCB_OTP1_ORIG_START_ADDRESS = 0xAF404200;
        public const uint UCB_OTP2_ORIG_START_ADDRESS = 0xAF404400;
        public const uint UCB_OTP3_ORIG_START_ADDRESS = 0xAF404600;
        public const uint UCB_OTP4_ORIG_START_ADDRESS = 0xAF404800;
        public const uint UCB_OTP5_ORIG_START_ADDRESS = 0xAF404A00;
        public const uint UCB_OTP6_ORIG_START_ADDRESS = 0xAF404C00;
        public const uint UCB_OTP7_ORIG_START_ADDRESS = 0xAF404E00;

        //Modified UCB
        public const uint UCB_OTP0_COPY_START_ADDRESS = 0xAF405000;
        public const uint UCB_OTP1_COPY_START_ADDRESS = 0xAF405200;
        public const uint UCB_OTP2_COPY_START_ADDRESS = 0xAF405400;
        public const uint UCB_OTP3_COPY_START_ADDRESS = 0xAF405600;
        public const uint UCB_OTP4_COPY_START_ADDRESS = 0xAF405800;
        public const uint UCB_OTP5_COPY_START_ADDRESS = 0xAF405A00;
        public const uint UCB_OTP6_COPY_START_ADDRESS = 0xAF405C00;
        public const uint UCB_OTP7_COPY_START_ADDRESS = 0xAF405E00;

        /// <summary>
        /// Byte offset of the 4-byte confirmation word within a 512-byte UCB, i.e. bytes 496 to
        /// 499; Tc3Helper reads it LSB first.
        /// </summary>
        public const uint UCB_CONFIRMATION_CODE_OFFSET = 0x1F0;
        /// <summary>
        /// CheckUcbConfirmationState treats either of these two codes as needing no update, and
        /// CreateUcbWithUnlockedCode writes UCB_UNLOCKED_CODE.
        /// </summary>
        public const uint UCB_UNLOCKED_CODE = 0x43211234;
        public const uint UCB_CONFIRMED_CODE = 0x57B5327F;
        public const uint UCB_BMHD_IDENT_NR = 0;
        public const uint UCB_PFLASH_IDENT_NR = 0x10;
        public const uint UCB_DFLASH_IDENT_NR = 0x11;
        public const uint UCB_ECPRIO_IDENT_NR = 0x16;
        public const uint UCB_SWAP_IDENT_NR = 0x17;

        // CPU SFR base addresses
        public static readonly uint[] CpuSfrBaseAddress = { 0xF8800000, 0xF8820000, 0xF8840000, 0xF8860000, 0xF8880000, 0xF88C0000 };

        /// <summary>
        /// These are offsets into a status buffer made of 4-byte words. The UID takes UID_LENGTH
        /// bytes from offset 16 (bytes 16 to 31), and no constant here names bytes 32 to 47 or 92
        /// to 99.
        /// </summary>
        public const uint UID_LENGTH = 16;
        public const uint BUFFER_JTAGID_OFFSET = 0;
        public const uint BUFFER_MANID_OFFSET = 4;
        public const uint BUFFER_CHIPID_OFFSET = 8;
        public const uint BUFFER_TPM_OFFSET = 12;
        public const uint BUFFER_UID_OFFSET = 16;
        public const uint BUFFER_EVRADCSTAT_OFFSET = 48;
        public const uint BUFFER_EVRRSTCON_OFFSET = 52;
        public const uint BUFFER_EVRSTAT_OFFSET = 56;
        public const uint BUFFER_EVRRSTSTAT_OFFSET = 60;
        public const uint BUFFER_PMSWSTAT_OFFSET = 64;
        public const uint BUFFER_SCU_RSTSTAT_OFFSET = 68;
        public const uint BUFFER_SCU_RSTCON_OFFSET = 72;
        public const uint BUFFER_SCU_STSTAT_OFFSET = 76;
        public const uint BUFFER_HF_STATUS_OFFSET = 80;
        public const uint BUFFER_HF_CONTROL_OFFSET = 84;
        public const uint BUFFER_HF_PROTECT_OFFSET = 88;
        public const uint BUFFER_HF_ERRSR_OFFSET = 100;
        public const uint BUFFER_DBGID_OFFSET = 104;
        public const uint BUFFER_HF_PROCONPF_OFFSET = 108;
        public const uint BUFFER_HF_PROCONTP_OFFSET = 112;
        public const uint BUFFER_HF_PROCONDF_OFFSET = 116;
        public const uint BUFFER_HF_PROCONRAM_OFFSET = 120;
        public const uint BUFFER_HF_PROCONDBG_OFFSET = 124;
        public const uint BUFFER_HF_MARGIN_OFFSET = 128;
        public const uint BUFFER_HP_PROCONP00_OFFSET = 132;
        public const uint BUFFER_HP_PROCONOTP00_OFFSET = 136;
        public const uint BUFFER_HP_PROCONWOP00_OFFSET = 140;
        public const uint CHIPID_CHREV_MASK = 0x3f; // bits 0..5 in Chip Revision field of CHIPID
    }
}
