// Stand-in for the Flex SDK's compiler, mxmlc.exe: it checks its inputs as the compiler does and
// writes an empty SWF movie in place of the compiled skin.
namespace Mxmlc
{
    using System;
    using System.IO;

    /// <summary>
    /// mxmlc.exe &lt;name&gt;.mxml [-include-libraries=&lt;file&gt; ...]
    /// </summary>
    public static class Program
    {
        private const string INCLUDE_LIBRARIES = "-include-libraries=";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Error: a source file must be specified.");
                return 1;
            }

            string mxmlPath = Path.GetFullPath(args[0]);
            if (File.Exists(mxmlPath) == false)
            {
                Console.WriteLine("Error: unable to open '" + args[0] + "'");
                return 1;
            }

            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].StartsWith(INCLUDE_LIBRARIES) == true)
                {
                    string library = args[i].Substring(INCLUDE_LIBRARIES.Length);
                    if (File.Exists(library) == false)
                    {
                        Console.WriteLine("Error: unable to open '" + library + "'");
                        return 1;
                    }
                }
            }

            string swfPath = Path.ChangeExtension(mxmlPath, ".swf");
            File.WriteAllBytes(swfPath, EmptyMovie());
            Console.WriteLine(swfPath + " (" + new FileInfo(swfPath).Length + " bytes)");
            return 0;
        }

        /// <summary>
        /// An uncompressed SWF file: the FWS header, version 9, the file length, an empty frame
        /// rectangle, 24 frames a second, one frame, and the End tag.
        /// </summary>
        private static byte[] EmptyMovie()
        {
            byte[] movie = new byte[] { (byte)'F', (byte)'W', (byte)'S', 9, 0, 0, 0, 0, 0, 0, 24, 1, 0, 0, 0 };
            BitConverter.GetBytes(movie.Length).CopyTo(movie, 4);
            return movie;
        }
    }
}
