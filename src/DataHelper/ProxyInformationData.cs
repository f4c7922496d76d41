/*
 * Holds a machine's proxy settings behind Java-style get/set method pairs with no logic of their
 * own. These include whether a proxy is active and applies to local addresses, a global HTTP flag,
 * the SOCKS version, an auto-config URL, per-protocol proxy entries, a URL exception list and a
 * remote DNS flag. Callers fill it through the setters after the empty constructor.
 */
using System.Collections.Generic;

namespace SupportCollector.DataHelper {
   #region ProxyInformationData

   public class ProxyInformationData {
      private bool proxyActivated;
      private bool localAdressProxy;
      private bool httpGlobal;
      /// <summary>
      /// Stays 0 until setSocksVersion is called.
      /// </summary>
      private int socksVersion;
      private string autoConfigURL;
      /// <summary>
      /// Both collections stay null until their setters run.
      /// </summary>
      private Dictionary<string, string> proxyDictionary;
      private List<string> proxyFreeURL;
      /// <summary>
      /// Nullable and starts at false rather than null, so null only appears if setRemoteDNS(null)
      /// is called, giving the value three states.
      /// </summary>
      private bool? remoteDNS = false;

      public ProxyInformationData() {
      }

      /**
        * Methoden
        */

      public bool getProxyActivated() {
         return proxyActivated;
      }

      public void setProxyActivated( bool proxyActivated ) {
         this.proxyActivated = proxyActivated;
      }

      public Dictionary<string, string> getProxyDictionary() {
         return proxyDictionary;
      }

      /// <summary>
      /// Stores the caller's dictionary reference itself, so later changes through either side are
      /// seen by both. setProxyFreeURL does the same with its list.
      /// </summary>
      public void setProxyDictionary( Dictionary<string, string> proxyDictionary ) {
         this.proxyDictionary = proxyDictionary;
      }

      public List<string> getProxyFreeURL() {
         return proxyFreeURL;
      }

      public void setProxyFreeURL( List<string> proxyFreeURL ) {
         this.proxyFreeURL = proxyFreeURL;
      }

      public bool? getRemoteDNS() {
         return remoteDNS;
      }

      public void setRemoteDNS( bool? remoteDNS ) {
         this.remoteDNS = remoteDNS;
      }

      public bool gethttpGlobal() {
         return httpGlobal;
      }

      public void setHttpGlobal( bool httpGlobal ) {
         this.httpGlobal = httpGlobal;
      }

      public int getSocksVersion() {
         return socksVersion;
      }

      public void setSocksVersion( int socksVersion ) {
         this.socksVersion = socksVersion;
      }

      public string getAutoConfigURL() {
         return autoConfigURL;
      }

      public void setAutoConfigURL( string autoConfigURL ) {
         this.autoConfigURL = autoConfigURL;
      }

      public bool getLocalAdressProxy() {
         return localAdressProxy;
      }

      public void setLocalAdressProxy( bool localAdressProxy ) {
         this.localAdressProxy = localAdressProxy;
      }
   }
   #endregion
}
