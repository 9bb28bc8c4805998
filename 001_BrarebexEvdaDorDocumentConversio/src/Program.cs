/*
 * Runs a named-pipe worker that converts or disarms each document it receives and answers with a
 * one-byte status followed by any payload. The command line fixes, for the whole process, the
 * document type, the license keys and the pipe directory. Each request is converted into a memory
 * buffer: Word and Excel become PDF through the Evo converters, and PDF goes through PdfDisarm.
 * Status 0 is followed by the result bytes, status 2 means there is nothing to return, and status
 * 3 is followed by UTF-8 exception text. The ReturnCodes values are the process exit codes.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.EvdaDor.IO.Pipes;

namespace Brarebex.EvdaDor.DocumentConversion
{
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            try
            {
                // With any count other than four, nothing is opened and exit code InvalidArguments
                // is returned.
                if (args.Length != 4)
                {
                    return ReturnCodes.InvalidArguments;
                }

                // The argument order is type, Evo license key, SecureBlackbox license key, pipe
                // directory.
                string pipeDirectory = args[3];
                string secureBlackboxLicenseKey = args[2];
                string evoPdfLicenseKey = args[1];

                string type = args[0];

                // Every request on this server uses the same type and keys taken from the
                // arguments above.
                using (var server = new NamedPipeServer(pipeDirectory))
                {
                    await server.RunAsync(
                        async (iteration, data, response, token) =>
                        {
                            try
                            {
                                // Output is buffered so no bytes reach the response until the
                                // conversion has succeeded.
                                using (var output = new MemoryStream())
                                {
                                    var result = await ConvertDocumentAsync(data, output, type, evoPdfLicenseKey, secureBlackboxLicenseKey);

                                    if (result == DocumentConverterResult.Disarmed)
                                    {
                                        // Status 0 must come before the document bytes, so the
                                        // reader can tell a result from an error.
                                        response.WriteByte(0);
                                        // Rewinds because the converter leaves the position at the
                                        // end of what it wrote.
                                        output.Seek(0, SeekOrigin.Begin);
                                        await output.CopyToAsync(response);
                                    }
                                    else
                                    {
                                        // Any other result, including NotDisarmed, sends only the
                                        // status byte and drops the buffered copy.
                                        response.WriteByte(2);
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                // Per-document failures, including an unknown type, are reported
                                // in the response instead of reaching the outer catch.
                                response.WriteByte(3);
                                byte[] bytes = Encoding.UTF8.GetBytes(exception.ToString());

                                await response.WriteAsync(bytes, 0, bytes.Length, CancellationToken.None);
                            }

                            return false;
                        },
                        CancellationToken.None);
                }

                return ReturnCodes.Success;
            }
            catch (Exception exception)
            {
                // Catches failures outside the request handler, such as creating or running the
                // pipe server.
                Console.Error.Write(exception.ToString());

                return ReturnCodes.GenericException;
            }
        }

        /// <summary>
        /// Chooses the converter by the exact, case-sensitive strings "Word", "Excel" and "PDF".
        /// </summary>
        private static async Task<DocumentConverterResult> ConvertDocumentAsync(Stream source, Stream output, string type, string evoPdfLicenseKey, string secureBlackboxLicenseKey)
        {
            switch (type)
            {
                case "Word":
                    // Word and Excel conversions always report Disarmed, so their output is always
                    // sent.
                    ConvertWordDocument(source, output, evoPdfLicenseKey);
                    return DocumentConverterResult.Disarmed;
                case "Excel":
                    ConvertExcelDocument(source, output, evoPdfLicenseKey);
                    return DocumentConverterResult.Disarmed;
                case "PDF":
                    return await ConvertPdfDocumentAsync(source, output, secureBlackboxLicenseKey);
                // An unknown type throws for each request; the handler turns this into status 3.
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, "Invalid type specified.");
            }
        }

        /// <summary>
        /// Checks all three arguments before handing the task from PdfDisarm straight back.
        /// </summary>
        private static Task<DocumentConverterResult> ConvertPdfDocumentAsync(Stream input, Stream output, string licenseKey)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            if (licenseKey == null)
            {
                throw new ArgumentNullException(nameof(licenseKey));
            }

            return PdfDisarm.DisarmPdfDocumentAsync(input, output, licenseKey);
        }

        private static void ConvertExcelDocument(Stream input, Stream output, string licenseKey)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            // Converts the spreadsheet stream to PDF in output using the Evo license key; a null
            // key is not rejected here.
            var converter = new EvoExcelToPdf.ExcelToPdfConverter
            {
                LicenseKey = licenseKey
            };

            converter.ConvertExcelStreamToStream(input, output);

        }

        private static void ConvertWordDocument(Stream input, Stream output, string licenseKey)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            // Converts the Word stream to PDF in output; like the Excel path, it does not check
            // the key.
            var converter = new EvoWordToPdf.WordToPdfConverter
            {
                LicenseKey = licenseKey
            };

            converter.ConvertWordStreamToStream(input, output);
        }

        /// <summary>
        /// Exit codes Main returns to the process that launched it.
        /// </summary>
        private static class ReturnCodes
        {
            public const int Success = 0;
            public const int InvalidArguments = 1;
            public const int InvalidType = 2;
            public const int GenericException = 3;
        }

    }
}
