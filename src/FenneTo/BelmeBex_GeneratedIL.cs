/*
 * Declares COM interfaces through which managed code calls into an unmanaged component: an
 * enum-to-string converter, sessions and a session list, scheduled meetings and a meeting list, a
 * token service and user settings. Every interface is ComImport, so nothing here has a managed
 * body. Early-bound calls go through the COM object's vtable, and late-bound callers go through
 * IDispatch using the DispId values. The lists expose a count, an indexer and an enumerator, and
 * their items are ITvSession or ITvScheduledMeeting2. Strings cross the boundary as BSTR
 * throughout.
 */
namespace FenneTo
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This is a dual interface, so its members can be reached by vtable calls or by IDispatch
    /// through their DispIds. .NET does not flatten inherited COM interfaces, so only the members
    /// declared here form this interface's slots after IDispatch, in declaration order. Reordering
    /// or inserting a member shifts every later slot and sends vtable calls to the wrong method.
    /// </summary>
    [ComImport, Guid("14B59F6C-4FF8-4AD9-BA71-D65FDF7AEC3B"), ComVisible(true), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface ITvConverter2 : ITvConverter
    {
        /// <summary>
        /// Each enum-to-string method has a matching string-to-enum method below it. The returned
        /// BSTR is copied into a managed string and freed by the marshaler.
        /// </summary>
        [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
        string ApplicationTypeToString([In] TvApplicationType type);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020001)][return: MarshalAs(UnmanagedType.BStr)]
        string SessionTypeToString([In] TvSessionType type);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020002)][return: MarshalAs(UnmanagedType.BStr)]
        string AddressTypeToString([In] TvAddressType type);
        [return: MarshalAs(UnmanagedType.BStr)][DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall)]
        string SessionFlagsToString([In] TvSessionFlags flags);
        /// <summary>
        /// The string goes in as a BSTR. This declaration does not define what comes back for text
        /// that matches no enum value; the COM object decides that.
        /// </summary>
        [DispId(0x60020004), MethodImpl(MethodImplOptions.InternalCall)]
        TvApplicationType StringToApplicationType([In, MarshalAs(UnmanagedType.BStr)] string sStr);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020005)]
        TvSessionType StringToSessionType([In, MarshalAs(UnmanagedType.BStr)] string sStr);
        [DispId(0x60020006), MethodImpl(MethodImplOptions.InternalCall)]
        TvAddressType StringToAddressType([In, MarshalAs(UnmanagedType.BStr)] string sStr);
        [DispId(0x60020007), MethodImpl(MethodImplOptions.InternalCall)]
        TvSessionFlags StringToSessionFlags([In, MarshalAs(UnmanagedType.BStr)] string sStr);
        /// <summary>
        /// These two members use the 0x6003 DispId range, while the eight type conversions above
        /// use the 0x6002 range.
        /// </summary>
        [DispId(0x60030000), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
        string TextResourceIDToString([In] TvTextResourceID trID);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030001)]
        TvTextResourceID StringToTextResourceID([In, MarshalAs(UnmanagedType.BStr)] string sStr);
    }

    /// <summary>
    /// The three ITvSession properties are repeated with new so that they fill the first slots of
    /// this interface's own vtable, with ITvSession's order and DispIds. Password comes after them.
    /// Changing that order would make vtable calls land on the wrong property.
    /// </summary>
    [ComImport, ComVisible(true), Guid("6EB079FD-5456-432D-BDAB-9B38DF8DD0EE"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface ITvMeetingSession : ITvSession
    {
        [DispId(0x60020000)]
        new TvSessionType SessionType { [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x60020001)]
        new TvSessionFlags SessionFlags { [DispId(0x60020001), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x60020002)]
        new ITvAddress RemoteAddress { [return: MarshalAs(UnmanagedType.Interface)][MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020002)] get; }
        /// <summary>
        /// Read-only; the password text comes back as a BSTR.
        /// </summary>
        [DispId(0x60030000)]
        string Password { [DispId(0x60030000), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    /// <summary>
    /// Represents one scheduled meeting whose properties and actions are all forwarded to the COM
    /// object. A property's getter and setter share one DispId because IDispatch tells them apart
    /// by invoke kind, propget versus propput.
    /// </summary>
    [ComImport, Guid("550C2D70-5456-4990-A6B2-20E1EF1C8EBC"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), ComVisible(true)]
    public interface ITvScheduledMeeting
    {
        /// <summary>
        /// In a COM interface, bool marshals as VARIANT_BOOL by default, where true is -1.
        /// </summary>
        [DispId(0x60020000)]
        bool IsAttached { [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// DateTime travels as an OLE Automation DATE, which carries no DateTimeKind. Values read
        /// back therefore arrive with Kind Unspecified, and nothing in the marshaling marks them as
        /// UTC.
        /// </summary>
        [DispId(0x60020001)]
        DateTime StartTimeUtc { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020001)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020001)][param: In] set; }
        [DispId(0x60020003)]
        DateTime EndTimeUtc { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020003)] get; [DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }
        [DispId(0x60020005)]
        ITvAddress Address { [return: MarshalAs(UnmanagedType.Interface)][DispId(0x60020005), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x60020006)]
        string Subject { [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)][DispId(0x60020006)] get; [param: In, MarshalAs(UnmanagedType.BStr)][DispId(0x60020006), MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(0x60020008)]
        bool SaveForReUse { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020008)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020008)][param: In] set; }
        [DispId(0x6002000a)]
        string CustomIdentifier { [return: MarshalAs(UnmanagedType.BStr)][DispId(0x6002000a), MethodImpl(MethodImplOptions.InternalCall)] get; [param: In, MarshalAs(UnmanagedType.BStr)][DispId(0x6002000a), MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(0x6002000c)]
        string CustomConferenceData { [DispId(0x6002000c), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000c)] set; }
        /// <summary>
        /// Commit, Delete and StartMeeting take no arguments and return nothing. PreserveSig is not
        /// set, so a failure HRESULT from the COM object is thrown as an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000e)]
        void Commit();
        [DispId(0x6002000f), MethodImpl(MethodImplOptions.InternalCall)]
        void Delete();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020010)]
        void StartMeeting();
    }

    /// <summary>
    /// Every ITvScheduledMeeting member is repeated with new, keeping the base order and DispIds,
    /// so this vtable begins with the same members as the base. ConferenceData is appended after
    /// them.
    /// </summary>
    [ComImport, Guid("AD9D431B-3B37-4F4A-B676-D43D8AEAD6E2"), ComVisible(true), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface ITvScheduledMeeting2 : ITvScheduledMeeting
    {
        [DispId(0x60020000)]
        new bool IsAttached { [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x60020001)]
        new DateTime StartTimeUtc { [DispId(0x60020001), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x60020001), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }
        [DispId(0x60020003)]
        new DateTime EndTimeUtc { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020003)] get; [DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }
        [DispId(0x60020005)]
        new ITvAddress Address { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020005)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x60020006)]
        new string Subject { [DispId(0x60020006), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020006)][param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0x60020008)]
        new bool SaveForReUse { [DispId(0x60020008), MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020008)][param: In] set; }
        [DispId(0x6002000a)]
        new string CustomIdentifier { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000a)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000a)] set; }
        [DispId(0x6002000c)]
        new string CustomConferenceData { [DispId(0x6002000c), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000c)] set; }
        [DispId(0x6002000e), MethodImpl(MethodImplOptions.InternalCall)]
        new void Commit();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000f)]
        new void Delete();
        [DispId(0x60020010), MethodImpl(MethodImplOptions.InternalCall)]
        new void StartMeeting();
        /// <summary>
        /// Read-only, unlike the settable CustomConferenceData above. It is the only member here in
        /// the 0x6003 range.
        /// </summary>
        [DispId(0x60030000)]
        string ConferenceData { [DispId(0x60030000), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    /// <summary>
    /// Items come back typed as ITvScheduledMeeting2. Because that interface inherits
    /// ITvScheduledMeeting, code written against the older interface can use them without a cast.
    /// </summary>
    [ComImport, Guid("1B1BD342-5456-4F9F-A027-1BA0254C8C0A"), ComVisible(true), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface ITvScheduledMeetingList : IEnumerable
    {
        [DispId(0x60020000)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020000)] get; }
        /// <summary>
        /// DispId -4 is the standard DISPID_NEWENUM. The custom marshaler wraps the COM
        /// IEnumVARIANT as a managed IEnumerator, which is what lets foreach walk the list.
        /// TypeLibFunc flag 1 is FRestricted, the usual marking for a _NewEnum member.
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")][TypeLibFunc((short) 1), DispId(-4), MethodImpl(MethodImplOptions.InternalCall)]
        new IEnumerator GetEnumerator();
        /// <summary>
        /// DispId 0 makes the indexer the default member, so late-bound callers can index the list
        /// object directly. Whether indexing starts at zero or one is decided by the COM object.
        /// </summary>
        [DispId(0)]
        ITvScheduledMeeting2 this[[In] int iIndex] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall)]
        void UpdateLocalCopy();
    }

    /// <summary>
    /// Each method takes a single string passed as a BSTR and returns nothing. An error HRESULT
    /// surfaces as an exception.
    /// </summary>
    [ComImport, Guid("FC73DAE1-5456-440C-B6EE-0D4A235B71B5"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), ComVisible(true)]
    public interface ITvService
    {
        [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall)]
        void UnlockToken([MarshalAs(UnmanagedType.BStr), In] string sGuid);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020001)]
        void LockToken([MarshalAs(UnmanagedType.BStr), In] string sGuid);
    }

    /// <summary>
    /// Base session view with three read-only properties. ITvMeetingSession repeats these
    /// properties before adding Password, and ITvSessionList returns its items as this type.
    /// </summary>
    [ComImport, ComVisible(true), Guid("F274CC23-5456-42B2-AC7A-5C5EA0D6EFBC"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface ITvSession
    {
        [DispId(0x60020000)]
        TvSessionType SessionType { [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [DispId(0x60020001)]
        TvSessionFlags SessionFlags { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020001)] get; }
        /// <summary>
        /// The address comes back as an interface pointer, which the runtime wraps in a callable
        /// wrapper.
        /// </summary>
        [DispId(0x60020002)]
        ITvAddress RemoteAddress { [return: MarshalAs(UnmanagedType.Interface)][DispId(0x60020002), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    /// <summary>
    /// Same shape as ITvScheduledMeetingList, but items are typed as ITvSession. Casting an item to
    /// ITvMeetingSession to read Password performs a QueryInterface, which succeeds only if that
    /// object supports the interface.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), ComVisible(true), Guid("457E4C9C-5456-471C-8A3C-F3BFC8DF242C")]
    public interface ITvSessionList : IEnumerable
    {
        [DispId(0x60020000)]
        int Count { [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall)] get; }
        [TypeLibFunc((short) 1), DispId(-4), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        [DispId(0)]
        ITvSession this[[In] int iIndex] { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020003)]
        void UpdateLocalCopy();
    }

    /// <summary>
    /// Holds a password check, two ways to unlock, and two settable name strings.
    /// </summary>
    [ComImport, ComVisible(true), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), Guid("DB86189D-5456-4B7B-B5AB-419653E156DD")]
    public interface ITvUserSettings
    {
        [DispId(0x60020000)]
        bool IsPasswordRequired { [DispId(0x60020000), MethodImpl(MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// Both unlock methods report their outcome as a VARIANT_BOOL converted to bool, not
        /// through an exception.
        /// </summary>
        [DispId(0x60020001), MethodImpl(MethodImplOptions.InternalCall)]
        bool UnlockWithPassword([MarshalAs(UnmanagedType.BStr), In] string sPassword);
        /// <summary>
        /// The salted hash and its salt are passed as two separate BSTRs, hash first. This
        /// declaration does not define how the hash is formed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020002)]
        bool UnlockWithHash([MarshalAs(UnmanagedType.BStr), In] string sSaltedPasswordHash, [MarshalAs(UnmanagedType.BStr), In] string sPasswordSalt);
        /// <summary>
        /// DisplayName and MeetingName each pair a getter and a setter under one DispId, and both
        /// directions marshal as BSTR.
        /// </summary>
        [DispId(0x60020003)]
        string DisplayName { [return: MarshalAs(UnmanagedType.BStr)][DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall)] get; [param: In, MarshalAs(UnmanagedType.BStr)][DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall)] set; }
        [DispId(0x60020005)]
        string MeetingName { [DispId(0x60020005), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020005)][param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }
}
