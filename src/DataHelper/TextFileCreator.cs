using System.IO;
using System.Collections.Generic;

namespace SupportCollector.DataHelper {
   class TextFileCreator {
      public override string ToString() {
         return "TextFile-Creator";
      }

      /// <summary>
      /// Writes p_lines, one a line, into the file p_fileName in p_savePath, creating the folder
      /// first; an existing file is replaced and an empty list yields an empty file.
      /// </summary>
      public void CreateFile( string p_savePath, string p_fileName, List<string> p_lines ) {
         try {
            Directory.CreateDirectory( p_savePath );
            File.WriteAllLines( Path.Combine( p_savePath, p_fileName ), p_lines );
         } catch ( System.Exception ) {
            Logger.WriteError( string.Format( "{0}: Error in creating textfile '{1}'",
                  ToString(), p_fileName ) );
            // After logging, the exception is rethrown, so callers still see the failure.
            throw;
         }
      }

      /// <summary>
      /// Writes one program a line, in list order: its name, a tab and its version.
      /// </summary>
      public void CreateFile( string p_savePath, string p_fileName, List<SoftwareData> p_programs ) {
         List<string> t_lines = new List<string>();
         foreach ( SoftwareData t_program in p_programs ) {
            t_lines.Add( string.Format( "{0}\t{1}", t_program.m_programname, t_program.m_version ) );
         }
         CreateFile( p_savePath, p_fileName, t_lines );
      }
   }
}
