/*
 * Maps S/MIME message kinds to file extensions: the enveloped kinds and signed data give ".p7m",
 * compressed data gives ".p7z".
 */
using System;
using Brarebex.EvdaDor.Cryptography;

namespace Brarebex.EvdaDor.Net.Smtp
{
	public static class SMimeTypeExtensions
	{
		public static string GetFileExtension(this SMimeType sMimeType)
		{
			switch (sMimeType)
			{
				case SMimeType.SignedAndEnveloped:
				case SMimeType.EnvelopedData:
				case SMimeType.MultipartEncrypted:
					return ".p7m";
				case SMimeType.SignedData:
					return ".p7m";
				case SMimeType.CompressedData:
					return ".p7z";
				default:
					// Any other kind throws rather than guessing an extension.
					throw new InvalidOperationException("SMimeType '" + sMimeType + "' ");
			}
		}
	}
}
