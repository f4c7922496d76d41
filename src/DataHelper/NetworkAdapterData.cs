/*
 * Holds one network adapter's name, MAC and address data, where the constructor takes arrays and
 * turns each into a single string joined with "; ". SetAdresses sorts each address by whether it
 * contains a colon: entries with one go to m_IPv6 and the rest to m_IPv4. The two static
 * public-address properties are shared by every instance and are not set by this class.
 */
using System;

namespace SupportCollector.DataHelper {
   #region NetworkAdapterData

   public class NetworkAdapterData {
      /// <summary>
      /// Name and MAC are stored as passed, while address, subnet and gateway properties stay null
      /// when the matching array is null.
      /// </summary>
      public string m_cardName {
         get;
         set;
      }

      public string m_mac {
         get;
         set;
      }

      public string m_IPv4 {
         get;
         set;
      }

      public string m_IPv6 {
         get;
         set;
      }

      public string m_subnets {
         get;
         set;
      }

      public string m_defGateways {
         get;
         set;
      }

      /// <summary>
      /// Static, so one value serves all adapters rather than being stored per card.
      /// </summary>
      public static string m_pubIp {
         get;
         set;
      }

      public static string m_pubIpv6 {
         get;
         set;
      }

      public NetworkAdapterData( string p_cardName, string p_mac, string[] p_adresses, string[] p_subnets,
            string[] p_defGateways ) {
         m_cardName = p_cardName;
         m_mac = p_mac;
         SetAdresses( p_adresses );
         SetSubnets( p_subnets );
         SetDefGateway( p_defGateways );
      }

      /// <summary>
      /// Each call appends to what m_IPv4 and m_IPv6 already hold, and its counters start at zero,
      /// so the separator is only placed between entries of this call. For example, two dotted
      /// entries and one with colons give m_IPv4 "first; third" and m_IPv6 "second".
      /// </summary>
      public void SetAdresses( string[] p_adresses ) {
         if ( p_adresses != null ) {
            int t_cntVal4 = 0;
            int t_cntVal6 = 0;
            foreach ( string t_cur in p_adresses ) {
               // A colon marks IPv6 notation, and dotted IPv4 text never contains one.
               if ( !t_cur.Contains( ":" ) ) {
                  if ( t_cntVal4 > 0 ) {
                     m_IPv4 += "; ";
                  }
                  m_IPv4 += t_cur;
                  t_cntVal4++;
               } else {
                  if ( t_cntVal6 > 0 ) {
                     m_IPv6 += "; ";
                  }
                  m_IPv6 += t_cur;
                  t_cntVal6++;
               }
            }
         }
      }

      /// <summary>
      /// Works the same way for subnets as SetDefGateway does for gateways: a separator goes before
      /// every entry except the first of the call, and a null array leaves the property unchanged.
      /// </summary>
      public void SetSubnets( string[] p_subnets ) {
         if ( p_subnets != null ) {
            int t_cntVal = 0;
            foreach ( string t_subnet in p_subnets ) {
               if ( t_cntVal > 0 ) {
                  m_subnets += "; ";
               }
               m_subnets += t_subnet;
               t_cntVal++;
            }
         }
      }

      public void SetDefGateway( string[] p_defGateways ) {
         if ( p_defGateways != null ) {
            int t_cntVal = 0;
            foreach ( string t_cur in p_defGateways ) {
               if ( t_cntVal > 0 ) {
                  m_defGateways += "; ";
               }
               m_defGateways += t_cur;
               t_cntVal++;
            }
         }
      }
   }
   #endregion
}
