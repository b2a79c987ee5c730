// Stand-in for the C++ standard library internals (MSVC, 32-bit): the std types' layouts and the
// std::string / std::vector members the program calls but does not hold.
using System;
using System.Runtime.InteropServices;
using static System.Runtime.InteropServices.LayoutKind;

namespace std {
    [StructLayout(Sequential, Size = 24)] internal struct co { }
    [StructLayout(Sequential, Size = 4)] internal struct ka { }
    internal struct ct { }
    internal struct mo { }
    internal struct mp { }
    internal struct ms { }
    [StructLayout(Sequential, Size = 12)] internal struct mn { }
    [StructLayout(Sequential, Size = 4)] internal struct mk { }
    [StructLayout(Sequential, Size = 4)] internal struct lx { }
    [StructLayout(Sequential, Size = 12)] internal struct ml { }
    [StructLayout(Sequential, Size = 4)] internal struct mm { }
    [StructLayout(Sequential, Size = 4)] internal struct ly { }
    [StructLayout(Sequential, Size = 12)] internal struct mq { }
    [StructLayout(Sequential, Size = 12)] internal struct mr { }
    internal struct jt { }
    internal struct _Container_base0 { }
    // vptr +0, what +4, +8 whether what is owned
    [StructLayout(Sequential, Size = 12)] internal struct exception { }
    [StructLayout(Sequential, Size = 12)] internal struct runtime_error { }
    [StructLayout(Sequential, Size = 20)] internal struct _System_error { }
    [StructLayout(Sequential, Size = 20)] internal struct system_error { }
    internal struct ios_base {
        [StructLayout(Sequential, Size = 20)] internal struct failure { }
    }
    [StructLayout(Sequential, Size = 4)] internal struct error_category { }
    [StructLayout(Sequential, Size = 8)] internal struct error_code { }
    [StructLayout(Sequential, Size = 8)] internal struct error_condition { }
}

internal unsafe partial class Module1 {
    // Not StringBegin: that keeps the text's address in an int, and strings on the stack sit above 2 GiB.
    internal static sbyte* StringPtr(std.co* a) => 16u <= *(uint*)((nint)a + 20) ? (sbyte*)*(int*)a : (sbyte*)a;

    static std.co* StringEndAt(std.co* a, uint size) {
        *(int*)((nint)a + 16) = (int)size;
        StringPtr(a)[size] = 0;
        return a;
    }

    // Room for newSize chars, text kept. Capacity grows by half at least: past 15 it is 16+ (heap).
    // Up to 15 chars always fit inline, so zeroed memory (capacity 0) works as an empty string too.
    static sbyte* StringGrow(std.co* a, uint newSize) {
        uint capacity = *(uint*)((nint)a + 20);

        if (capacity < newSize && 16u <= newSize) {
            uint grown = Math.Max(newSize | 15u, capacity + capacity / 2u);
            sbyte* buffer = (sbyte*)@new(grown + 1u);

            Buffer.MemoryCopy(StringPtr(a), buffer, grown + 1u, *(uint*)((nint)a + 16) + 1u);
            if (16u <= capacity) {
                delete((void*)*(int*)a);
            }
            *(int*)a = (int)buffer;
            *(int*)((nint)a + 20) = (int)grown;
        }
        return StringPtr(a);
    }

    internal static std.co* StringAppendChars(std.co* a, uint count, sbyte ch) {
        uint size = *(uint*)((nint)a + 16);
        sbyte* data = StringGrow(a, size + count);

        for (uint i = 0u; i < count; i++) {
            data[size + i] = ch;
        }
        return StringEndAt(a, size + count);
    }

    // text may lie in a's own buffer (then a does not grow), so it is moved.
    internal static std.co* StringAssign(std.co* a, sbyte* text, uint length) {
        Buffer.MemoryCopy(text, StringGrow(a, length), length, length);
        return StringEndAt(a, length);
    }

    internal static std.co* StringAssign(std.co* a, sbyte* text) {
        uint length = 0u;

        while (text[length] != 0) {
            length++;
        }
        return StringAssign(a, text, length);
    }

    internal static std.co* StringAssign(std.co* a, std.co* right, uint offset, uint count) {
        uint size = *(uint*)((nint)right + 16);

        if (size < offset) {
            throw new ArgumentOutOfRangeException(nameof(offset), "invalid string position");
        }
        return StringAssign(a, StringPtr(right) + offset, Math.Min(count, size - offset));
    }

    // a must be empty: it takes right's 24 bytes, inline text or heap pointer.
    internal static void StringAssignRvalue(std.co* a, std.co* right) {
        Buffer.MemoryCopy(right, a, 24, 24);
        StringTidy(right, false, 0u);
    }

    /// <summary>
    /// Leaves an inline string (capacity 15) of the first newSize chars; when built, a heap buffer is
    /// freed after they are copied inline.
    /// </summary>
    internal static void StringTidy(std.co* a, [MarshalAs(UnmanagedType.U1)] bool built, uint newSize) {
        if (built && 16u <= *(uint*)((nint)a + 20)) {
            sbyte* heap = (sbyte*)*(int*)a;

            Buffer.MemoryCopy(heap, a, 16, newSize);
            delete(heap);
        }
        *(int*)((nint)a + 20) = 15;
        StringEndAt(a, newSize);
    }

    static bool StringMatches(std.co* a, uint at, sbyte* ptr, uint count) {
        uint i = 0u;

        while (i < count && StringPtr(a)[at + i] == ptr[i]) {
            i++;
        }
        return i == count;
    }

    /// <summary>
    /// npos (0xFFFFFFFF) when nothing matches. An empty pattern matches at off if off is not past the
    /// size; in StringRFind at min(off, size).
    /// </summary>
    internal static uint StringFind(std.co* a, sbyte* ptr, uint off, uint count) {
        uint size = *(uint*)((nint)a + 16);

        for (uint at = off; at <= size && count <= size - at; at++) {
            if (StringMatches(a, at, ptr, count)) {
                return at;
            }
        }
        return 0xFFFFFFFFu;
    }

    internal static uint StringRFind(std.co* a, sbyte* ptr, uint off, uint count) {
        uint size = *(uint*)((nint)a + 16);

        for (uint at = count <= size ? Math.Min(off, size - count) : 0xFFFFFFFFu; at != 0xFFFFFFFFu; at--) {
            if (StringMatches(a, at, ptr, count)) {
                return at;
            }
        }
        return 0xFFFFFFFFu;
    }

    /// <summary>
    /// Opens a gap of count elements of size bytes before where. Storage doubles; elements move
    /// bytewise, a valid move for std::string (inline text is in its 24 bytes, a heap buffer by pointer).
    /// </summary>
    static byte* VectorOpenGap(void* a, int where, uint count, uint size) {
        int first = *(int*)a, last = *(int*)((nint)a + 4), offset = where - first;
        uint gap = count * size;

        if ((uint)(*(int*)((nint)a + 8) - last) < gap) {
            uint capacity = (uint)(*(int*)((nint)a + 8) - first);
            uint grown = Math.Max(2u * capacity, (uint)(last - first) + gap);
            byte* block = (byte*)@new(grown);

            Buffer.MemoryCopy((void*)first, block, grown, last - first);
            delete((void*)first);
            last = (int)block + (last - first);
            first = *(int*)a = (int)block;
            *(int*)((nint)a + 8) = first + (int)grown;
        }
        byte* at = (byte*)(first + offset);

        Buffer.MemoryCopy(at, at + gap, last - (int)at, last - (int)at);
        *(int*)((nint)a + 4) = last + (int)gap;
        return at;
    }

    static void StringCopy(std.co* a, std.co* right) {
        StringTidy(a, false, 0u);
        StringAssign(a, StringPtr(right), *(uint*)((nint)right + 16));
    }

    // val is copied before the gap opens, as it may be an element; so in RecipientVectorInsertN.
    internal static void StringVectorInsertValue(std.mn* a, std.mk* result, std.lx where, std.co* val) {
        std.co copy;

        StringCopy(&copy, val);
        byte* at = VectorOpenGap(a, *(int*)&where, 1u, 24u);

        Buffer.MemoryCopy(&copy, at, 24, 24);
        *(int*)result = (int)at;
    }

    internal static void RecipientVectorInsertN(std.ml* a, std.mm* result, std.ly where, uint count, CSmtp.Recipient* val) {
        CSmtp.Recipient copy;
        std.co* name = (std.co*)&copy;

        StringCopy(name, (std.co*)val);
        StringCopy(name + 1, (std.co*)val + 1);
        std.co* at = (std.co*)VectorOpenGap(a, *(int*)&where, count, 48u);

        for (uint i = 0u; i < 2u * count; i++) {
            StringCopy(at + i, name + i % 2u);
        }
        RecipientDestroy(&copy, 0u);
        *(int*)result = (int)at;
    }

    // Release builds have no iterator debugging, so there are no iterators to orphan.
    internal static void ContainerOrphanAll(std._Container_base0* a) { }

    internal static void ExceptionDestroy(std.exception* a) {
        if (*(byte*)((nint)a + 8) != 0) {
            delete((void*)*(int*)((nint)a + 4));
        }
        *(int*)((nint)a + 4) = 0;
        *(byte*)((nint)a + 8) = 0;
    }
}
