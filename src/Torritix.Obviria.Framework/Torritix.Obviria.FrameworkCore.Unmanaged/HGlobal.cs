using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Torritix.Obviria.FrameworkCore.Unmanaged
{
    /// <summary>
    /// A block of unmanaged (HGlobal) memory, freed on dispose when owned; converts to its address.
    /// </summary>
    public class HGlobalBuffer : IDisposable
    {
        private readonly bool _Owned;

        /// <summary>Allocates a zeroed block.</summary>
        public HGlobalBuffer(int size)
        {
            Size = size;
            Pointer = Marshal.AllocHGlobal(Math.Max(size, 1));
            Marshal.Copy(new byte[Math.Max(size, 1)], 0, Pointer, Math.Max(size, 1));
            _Owned = true;
        }

        /// <summary>Allocates a block holding the bytes.</summary>
        public HGlobalBuffer(byte[] bytes) : this(bytes.Length)
        {
            Marshal.Copy(bytes, 0, Pointer, bytes.Length);
        }

        /// <summary>Wraps an existing block.</summary>
        /// <param name="pointer">its address</param>
        /// <param name="size">its size in bytes</param>
        /// <param name="owned">whether dispose frees it</param>
        public HGlobalBuffer(IntPtr pointer, int size, bool owned)
        {
            Pointer = pointer;
            Size = size;
            _Owned = owned;
        }

        /// <summary>The address.</summary>
        public IntPtr Pointer { get; private set; }

        /// <summary>The size in bytes.</summary>
        public int Size { get; }

        /// <summary>A copy of the bytes.</summary>
        public byte[] AsArray()
        {
            var bytes = new byte[Size];
            if (Pointer != IntPtr.Zero && Size > 0)
            {
                Marshal.Copy(Pointer, bytes, 0, Size);
            }

            return bytes;
        }

        /// <summary>The address.</summary>
        public static implicit operator IntPtr(HGlobalBuffer buffer)
        {
            return buffer?.Pointer ?? IntPtr.Zero;
        }

        /// <summary>Frees the block when owned.</summary>
        public void Dispose()
        {
            if (_Owned && Pointer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Pointer);
            }

            Pointer = IntPtr.Zero;
        }
    }

    /// <summary>
    /// A zero terminated UTF-16 string in unmanaged memory.
    /// </summary>
    public class HGlobalString : HGlobalBuffer
    {
        /// <summary>Allocates the string.</summary>
        public HGlobalString(string text) : base(Encoding.Unicode.GetBytes((text ?? string.Empty) + "\0"))
        {
        }
    }

    /// <summary>
    /// A structure in unmanaged memory.
    /// </summary>
    public class HGlobalStructure<T> : HGlobalBuffer where T : struct
    {
        /// <summary>Allocates a copy of the structure.</summary>
        public HGlobalStructure(ref T value) : base(Marshal.SizeOf(typeof(T)))
        {
            Marshal.StructureToPtr(value, Pointer, false);
        }

        /// <summary>Allocates a copy of the structure held at the start of a buffer.</summary>
        public HGlobalStructure(HGlobalBuffer buffer) : base(buffer.AsArray())
        {
        }

        /// <summary>The structure.</summary>
        public T AsStructure()
        {
            return (T)Marshal.PtrToStructure(Pointer, typeof(T));
        }
    }

    /// <summary>
    /// An array of structures in unmanaged memory.
    /// </summary>
    public class HGlobalStructureArray<T> : HGlobalBuffer where T : struct
    {
        private static readonly int ItemSize = Marshal.SizeOf(typeof(T));

        /// <summary>Allocates a copy of the structures.</summary>
        public HGlobalStructureArray(T[] items) : base(ItemSize * items.Length)
        {
            Count = items.Length;
            for (int index = 0; index < items.Length; index++)
            {
                Marshal.StructureToPtr(items[index], Pointer + index * ItemSize, false);
            }
        }

        /// <summary>Wraps an existing array.</summary>
        public HGlobalStructureArray(IntPtr pointer, int count, bool owned) : base(pointer, ItemSize * count, owned)
        {
            Count = count;
        }

        /// <summary>Number of structures.</summary>
        public int Count { get; }

        /// <summary>A copy of the structures.</summary>
        public new T[] AsArray()
        {
            var items = new T[Count];
            for (int index = 0; index < Count && Pointer != IntPtr.Zero; index++)
            {
                items[index] = (T)Marshal.PtrToStructure(Pointer + index * ItemSize, typeof(T));
            }

            return items;
        }
    }

    /// <summary>
    /// The result of a Win32 call that answers a BOOL, with the last error taken at once.
    /// </summary>
    public struct NativeResult
    {
        /// <summary>Takes the result and the last Win32 error.</summary>
        public NativeResult(bool succeeded)
        {
            IsSucceeded = succeeded;
            ErrorCode = succeeded ? 0u : (uint)Marshal.GetLastWin32Error();
        }

        /// <summary>Whether the call succeeded.</summary>
        public bool IsSucceeded { get; }

        /// <summary>Whether the call failed.</summary>
        public bool IsFailed
        {
            get { return !IsSucceeded; }
        }

        /// <summary>The Win32 error of a failed call.</summary>
        public uint ErrorCode { get; }
    }
}
