// Stand-in for the C runtime's operator new and delete (@new, delete) and isalnum. The program keeps
// pointers in 4-byte fields, so every block comes from one arena that libc's mmap places below 2 GiB.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal unsafe partial class Module1 {
    [DllImport("libc", EntryPoint = "mmap")]
    static extern IntPtr Mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

    const int ArenaBase = 0x100000, ArenaSize = 0x10000000;
    static int arenaTop;
    static readonly Dictionary<int, Stack<int>> freeBlocks = new Dictionary<int, Stack<int>>();

    /// <summary>
    /// operator new: a zeroed block of at least size bytes. Its rounded size sits in the 8 bytes before
    /// it, so delete can put the block back on the free list of that size.
    /// </summary>
    internal static void* @new(uint size) {
        lock (freeBlocks) {
            if (arenaTop == 0) {
                // PROT_READ | PROT_WRITE; MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_FIXED_NOREPLACE
                if (Mmap((IntPtr)ArenaBase, (UIntPtr)ArenaSize, 3, 0x2 | 0x20 | 0x4000 | 0x100000, -1, IntPtr.Zero) != (IntPtr)ArenaBase) {
                    throw new OutOfMemoryException("no arena below 2 GiB");
                }
                arenaTop = ArenaBase;
            }
            int rounded = (int)((size + 15u) & ~15u);
            int block;

            if (freeBlocks.TryGetValue(rounded, out Stack<int> list) && list.Count > 0) {
                block = list.Pop();
            } else {
                if (arenaTop + rounded + 16 > ArenaBase + ArenaSize) {
                    return null;
                }
                block = arenaTop + 16;
                arenaTop = block + rounded;
                *(int*)(block - 8) = rounded;
            }
            for (int i = 0; i < rounded; i += 4) {
                *(int*)(block + i) = 0;
            }
            return (void*)block;
        }
    }

    internal static void delete(void* block) {
        if (block == null) {
            return;
        }
        lock (freeBlocks) {
            int rounded = *(int*)((nint)block - 8);

            if (!freeBlocks.TryGetValue(rounded, out Stack<int> list)) {
                freeBlocks[rounded] = list = new Stack<int>();
            }
            list.Push((int)block);
        }
    }

    internal static int isalnum(int c) => c < 128 && char.IsLetterOrDigit((char)c) ? 1 : 0;
}
