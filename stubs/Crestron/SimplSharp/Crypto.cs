// Stand-in for Crestron's SIMPL# Cryptography (MD5, RijndaelManaged, CryptoStream): hands on to
// System.Security.Cryptography (Rijndael with 128-bit blocks is AES).
using System;
using System.IO;

namespace Crestron.SimplSharp.Cryptography
{
    public class MD5
    {
        private readonly System.Security.Cryptography.MD5 _md5 = System.Security.Cryptography.MD5.Create();

        public static MD5 Create() { return new MD5(); }

        public byte[] ComputeHash(byte[] buffer) { return _md5.ComputeHash(buffer); }
    }

    public interface ICryptoTransform : System.Security.Cryptography.ICryptoTransform { }

    class CryptoTransform : ICryptoTransform
    {
        private readonly System.Security.Cryptography.ICryptoTransform _t;

        public CryptoTransform(System.Security.Cryptography.ICryptoTransform t) { _t = t; }

        public int InputBlockSize { get { return _t.InputBlockSize; } }
        public int OutputBlockSize { get { return _t.OutputBlockSize; } }
        public bool CanTransformMultipleBlocks { get { return _t.CanTransformMultipleBlocks; } }
        public bool CanReuseTransform { get { return _t.CanReuseTransform; } }
        public int TransformBlock(byte[] input, int offset, int count, byte[] output, int outputOffset) { return _t.TransformBlock(input, offset, count, output, outputOffset); }
        public byte[] TransformFinalBlock(byte[] input, int offset, int count) { return _t.TransformFinalBlock(input, offset, count); }
        public void Dispose() { _t.Dispose(); }
    }

    /// <summary>
    /// Backed by Aes, so only the 128-bit block size is available, unlike .NET's RijndaelManaged,
    /// which also allows 192- and 256-bit blocks.
    /// </summary>
    public class RijndaelManaged : IDisposable
    {
        private readonly System.Security.Cryptography.Aes _aes = System.Security.Cryptography.Aes.Create();

        public byte[] Key { get { return _aes.Key; } set { _aes.Key = value; } }

        public byte[] IV { get { return _aes.IV; } set { _aes.IV = value; } }

        public void GenerateKey() { _aes.GenerateKey(); }

        public void GenerateIV() { _aes.GenerateIV(); }

        public ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) { return new CryptoTransform(_aes.CreateEncryptor(key, iv)); }

        public ICryptoTransform CreateDecryptor(byte[] key, byte[] iv) { return new CryptoTransform(_aes.CreateDecryptor(key, iv)); }

        public void Dispose() { _aes.Dispose(); }
    }

    public enum CryptoStreamMode { Read, Write }

    public class CryptoStream : System.Security.Cryptography.CryptoStream
    {
        public CryptoStream(Stream stream, ICryptoTransform transform, CryptoStreamMode mode)
            : base(stream, transform, (System.Security.Cryptography.CryptoStreamMode)mode) { }
    }
}
