/*
 * Win32 message, notification and list-view state constants, with a helper that packs a
 * state-image index into the item state bits.
 */
namespace CymeVia.WinForms
{
    // shared constants:
    internal class Win32
    {
        // from winuser.h
        public const int WM_NOTIFY = 0x004E;
        public const int WM_REFLECT = 0x2000;

        public static int INDEXTOSTATEIMAGEMASK(int index)
        {
            // Shifts the index into bits 12 to 15, the LVIS_STATEIMAGEMASK range; for example,
            // index 2 becomes 2 << 12 = 0x2000.
            return (((index)) << 12);
        }

        // from commctrl.h
        public const int LVM_FIRST = 0x1000;
        public const int LVM_SETITEMSTATE = LVM_FIRST + 43;

        public const int LVN_FIRST = -100;
        public const int LVN_ITEMCHANGING = LVN_FIRST - 0;
        public const int LVN_ITEMCHANGED = LVN_FIRST - 1;
        public const int LVIF_STATE = 0x0008;

        public const int LVIS_STATEIMAGEMASK = 0xF000;
        public const int LVIS_SELECTED = 0x0002;
    }
}
