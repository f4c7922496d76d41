/*
 * Writes a tree of IReg entries into a text file in Windows .reg export format. CreateFile opens
 * the writer, emits the header and hands each top-level entry to WriteRegistryEntries. That method
 * recurses through keys and uses FormatValueType to render each value as one line.
 */
using System.IO;
using System.Collections.Generic;

namespace SupportCollector.DataHelper {
   class RegFileCreator {
      /// <summary>
      /// Shared between CreateFile and WriteRegistryEntries, and only usable while the using block
      /// in CreateFile is open.
      /// </summary>
      private TextWriter tw;

      public override string ToString() {
         return "RegFile-Creator";
      }

      public string CreateFile( string p_savePath, string p_version, List<IReg> p_registryEntrys ) {
         try {
            Directory.CreateDirectory( p_savePath );
            // A save path of C:\out with version 5 gives C:\out\Reg_5.reg.txt, so a later call
            // with the same version overwrites the earlier file.
            string t_path = string.Format( @"{0}\Reg_{1}.reg.txt", p_savePath, p_version );

            using ( tw = new StreamWriter( t_path ) ) {
               // The header must be the first line for the text to be read as a registry export.
               // An empty entry list still yields a file holding only this line, plus an info log.
               tw.WriteLine( "Windows Registry Editor Version 5.00" );
               if ( p_registryEntrys.Count == 0 ) {
                  Logger.WriteInfo( string.Format( "{0}: No registry entries found for Version: {1}",
                        ToString(), p_version ) );
               }
               foreach ( IReg t_regEntry in p_registryEntrys ) {
                  WriteRegistryEntries( t_regEntry );
               }
            }
            return t_path;
         } catch ( System.Exception ) {
            Logger.WriteError( string.Format( "{0}: Error in creating Regfile for '{1}'",
                  ToString(), p_version ) );
            throw;
         }
      }

      /// <summary>
      /// Keys are written depth-first as their own bracketed sections, and a value line belongs to
      /// the most recent header above it. Values in m_subKeys therefore need to come before nested
      /// keys, or they end up under the nested key's section.
      /// </summary>
      private void WriteRegistryEntries( IReg p_registryEntry ) {
         if ( p_registryEntry.IsRegKey() ) {
            tw.WriteLine( "" );
            // The header uses the full m_path, and m_name is not written for keys.
            tw.WriteLine( string.Format( "[{0}]", p_registryEntry.m_path ) );
            foreach ( IReg t_regEntries in p_registryEntry.m_subKeys ) {
               WriteRegistryEntries( t_regEntries );
            }
         } else {
            tw.WriteLine( FormatValueType( p_registryEntry ) );
         }
      }

      /// <summary>
      /// Any type not matched below returns an empty string, which still becomes a blank line. String
      /// values get backslash and quote escaped; DWORD, hex and hex(7) value text is inserted as is, so
      /// it must already be in export format.
      /// </summary>
      private string FormatValueType( IReg p_regValue ) {
         string t_line = "";
         if ( p_regValue.m_type == RegKeyType.REG_DWORD ) {
            t_line = string.Format( "\"{0}\"={1}:{2}", p_regValue.m_name, "dword", p_regValue.m_value );
         } else if ( p_regValue.m_type == RegKeyType.REG_BINARY ) {
            t_line = string.Format( "\"{0}\"={1}:{2}", p_regValue.m_name, "hex", p_regValue.m_value );
         } else if ( p_regValue.m_type == RegKeyType.REG_SZ ) {
            // For example, the text C:\a"b is written as "C:\\a\"b".
            t_line = string.Format( "\"{0}\"=\"{1}\"", p_regValue.m_name, p_regValue.m_value.Replace( "\\", "\\\\" ).Replace( "\"", "\\\"" ) );
         } else if ( p_regValue.m_type == RegKeyType.REG_MULTI_SZ ) {
            t_line = string.Format( "\"{0}\"={1}:{2}", p_regValue.m_name, "hex(7)", p_regValue.m_value );
         }

         return t_line;
      }
   }
}
