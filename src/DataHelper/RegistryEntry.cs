/*
 * Builds a registry tree from IReg nodes, where RegKey is a branch with a path and children and
 * RegValue is a leaf with a name, value and type. RegFileCreator walks this tree through IsRegKey
 * and m_subKeys.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace SupportCollector.DataHelper {
   public abstract class IReg {
      public string m_name {
         get;
         set;
      }

      public string m_path {
         get;
         set;
      }

      public RegKeyType m_type {
         get;
         set;
      }

      public string m_value {
         get;
         set;
      }

      public List<IReg> m_subKeys {
         get;
         set;
      }

      public RegistryKey m_baseHive {
         get;
         set;
      }

      /// <summary>
      /// Key constructor: m_value stays null and m_type keeps its default. m_subKeys is created in
      /// both constructors, so it is never null after construction.
      /// </summary>
      public IReg( string p_name, string p_path ) {
         m_subKeys = new List<IReg>();
         m_name = p_name;
         m_path = p_path;
      }

      /// <summary>
      /// Value constructor: m_path stays null and the empty m_subKeys list is never filled.
      /// </summary>
      public IReg( string p_name, string p_value, RegKeyType p_type ) {
         m_subKeys = new List<IReg>();
         m_name = p_name;
         m_value = p_value;
         m_type = p_type;
      }

      /// <summary>
      /// Does nothing in the base class, so adding to a RegValue is silently ignored.
      /// </summary>
      public virtual void AddEntry( IReg p_reg ) {
      }

      public virtual bool IsRegKey() {
         return false;
      }
   }

   public class RegKey : IReg {
      public RegKey( string p_name, string p_path ) : base( p_name, p_path ) {
      }

      public override void AddEntry( IReg p_reg ) {
         m_subKeys.Add( p_reg );
      }

      /// <summary>
      /// Tells the file writer to emit a section header and recurse instead of formatting a value
      /// line.
      /// </summary>
      public override bool IsRegKey() {
         return true;
      }
   }

   public class RegValue : IReg {
      public RegValue( string p_name, string p_value, RegKeyType p_type ) : base( p_name, p_value, p_type ) {
      }
   }
}
