/*
 * Declares the client-side contract of a WCF SOAP service for looking up membership records, as
 * produced by the System.ServiceModel tooling. Each of the ten operations appears twice: once as a
 * blocking method and once as a Task-returning method. Both forms carry the same Action and
 * ReplyAction, so they name the same message on the wire. Every operation takes uUserID and
 * iRecordSource as its first two strings, and no call depends on an earlier one, so calls can be
 * made in any order. Warning 1591 on missing XML comments is silenced here and restored after the
 * interface.
 */
#pragma warning disable 1591

/// <summary>
/// ConfigurationName lets client endpoint configuration refer to this contract by the bare name
/// IMembershipLookupService instead of a namespace-qualified type name, so renaming it breaks any
/// endpoint entries that use that name.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[global::System.ServiceModel.ServiceContractAttribute(ConfigurationName="IMembershipLookupService")]
public interface IMembershipLookupService {
    
    /// <summary>
    /// The Action and ReplyAction strings are matched against the SOAP action headers the service
    /// uses, so they must stay exactly equal to the service's. A mismatch makes the call fail at
    /// run time rather than at compile time.
    /// </summary>
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/Membership_Verify", ReplyAction="http://tempuri.org/IMembershipLookupService/Membership_VerifyResponse")]
    [global::System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://tempuri.org/IMembershipLookupService/Membership_VerifyExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
    string Membership_Verify(string uUserID, string iRecordSource, string MembershipID, string ZipCode);
    
    /// <summary>
    /// Task-based twin of Membership_Verify. It shares that operation's Action and ReplyAction and
    /// carries no FaultContract of its own, so the two forms must be edited together.
    /// </summary>
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/Membership_Verify", ReplyAction="http://tempuri.org/IMembershipLookupService/Membership_VerifyResponse")]
    System.Threading.Tasks.Task<string> Membership_VerifyAsync(string uUserID, string iRecordSource, string MembershipID, string ZipCode);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/Membership_Verify_DOB", ReplyAction="http://tempuri.org/IMembershipLookupService/Membership_Verify_DOBResponse")]
    [global::System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://tempuri.org/IMembershipLookupService/Membership_Verify_DOBExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
    string Membership_Verify_DOB(string uUserID, string iRecordSource, string MembershipID, string DOB);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/Membership_Verify_DOB", ReplyAction="http://tempuri.org/IMembershipLookupService/Membership_Verify_DOBResponse")]
    System.Threading.Tasks.Task<string> Membership_Verify_DOBAsync(string uUserID, string iRecordSource, string MembershipID, string DOB);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/Membership_Verify_LastName", ReplyAction="http://tempuri.org/IMembershipLookupService/Membership_Verify_LastNameResponse")]
    [global::System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://tempuri.org/IMembershipLookupService/Membership_Verify_LastNameExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
    string Membership_Verify_LastName(string uUserID, string iRecordSource, string MembershipID, string LastName);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/Membership_Verify_LastName", ReplyAction="http://tempuri.org/IMembershipLookupService/Membership_Verify_LastNameResponse")]
    System.Threading.Tasks.Task<string> Membership_Verify_LastNameAsync(string uUserID, string iRecordSource, string MembershipID, string LastName);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_Search_ByClubCode", ReplyAction="http://tempuri.org/IMembershipLookupService/MembershipInfo_Search_ByClubCodeResponse")]
    [global::System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_Search_ByClubCodeExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
    AAUWebServices.Membership.MemberInformation_Public_Web[] MembershipInfo_Search_ByClubCode(string uUserID, string iRecordSource, string MembershipID, string ClubCode, string CategoryCode);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_Search_ByClubCode", ReplyAction="http://tempuri.org/IMembershipLookupService/MembershipInfo_Search_ByClubCodeResponse")]
    System.Threading.Tasks.Task<AAUWebServices.Membership.MemberInformation_Public_Web[]> MembershipInfo_Search_ByClubCodeAsync(string uUserID, string iRecordSource, string MembershipID, string ClubCode, string CategoryCode);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_Search", ReplyAction="http://tempuri.org/IMembershipLookupService/MembershipInfo_SearchResponse")]
    [global::System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_SearchExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
    AAUWebServices.Membership.MemberInformation_Public_Web[] MembershipInfo_Search(string uUserID, string iRecordSource, string FirstName, string MiddleName, string LastName, string DOB, string ZipCode);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_Search", ReplyAction="http://tempuri.org/IMembershipLookupService/MembershipInfo_SearchResponse")]
    System.Threading.Tasks.Task<AAUWebServices.Membership.MemberInformation_Public_Web[]> MembershipInfo_SearchAsync(string uUserID, string iRecordSource, string FirstName, string MiddleName, string LastName, string DOB, string ZipCode);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_Get", ReplyAction="http://tempuri.org/IMembershipLookupService/MembershipInfo_GetResponse")]
    [global::System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_GetExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
    AAUWebServices.Membership.MemberInformation_Public_Web MembershipInfo_Get(string uUserID, string iRecordSource, string MembershipID, string ZipCode);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_Get", ReplyAction="http://tempuri.org/IMembershipLookupService/MembershipInfo_GetResponse")]
    System.Threading.Tasks.Task<AAUWebServices.Membership.MemberInformation_Public_Web> MembershipInfo_GetAsync(string uUserID, string iRecordSource, string MembershipID, string ZipCode);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_Get_DOB", ReplyAction="http://tempuri.org/IMembershipLookupService/MembershipInfo_Get_DOBResponse")]
    [global::System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_Get_DOBExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
    AAUWebServices.Membership.MemberInformation_Public_Web MembershipInfo_Get_DOB(string uUserID, string iRecordSource, string MembershipID, string DOB);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_Get_DOB", ReplyAction="http://tempuri.org/IMembershipLookupService/MembershipInfo_Get_DOBResponse")]
    System.Threading.Tasks.Task<AAUWebServices.Membership.MemberInformation_Public_Web> MembershipInfo_Get_DOBAsync(string uUserID, string iRecordSource, string MembershipID, string DOB);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_Get_LastName", ReplyAction="http://tempuri.org/IMembershipLookupService/MembershipInfo_Get_LastNameResponse")]
    [global::System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_Get_LastNameExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
    AAUWebServices.Membership.MemberInformation_Public_Web MembershipInfo_Get_LastName(string uUserID, string iRecordSource, string MembershipID, string LastName);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/MembershipInfo_Get_LastName", ReplyAction="http://tempuri.org/IMembershipLookupService/MembershipInfo_Get_LastNameResponse")]
    System.Threading.Tasks.Task<AAUWebServices.Membership.MemberInformation_Public_Web> MembershipInfo_Get_LastNameAsync(string uUserID, string iRecordSource, string MembershipID, string LastName);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/ClubMemberListing_Get", ReplyAction="http://tempuri.org/IMembershipLookupService/ClubMemberListing_GetResponse")]
    [global::System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://tempuri.org/IMembershipLookupService/ClubMemberListing_GetExceptionFault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
    AAUWebServices.Membership.MemberInformation_Public_Web[] ClubMemberListing_Get(string uUserID, string iRecordSource, string ClubCode, string RepresentativeMembershipID);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/ClubMemberListing_Get", ReplyAction="http://tempuri.org/IMembershipLookupService/ClubMemberListing_GetResponse")]
    System.Threading.Tasks.Task<AAUWebServices.Membership.MemberInformation_Public_Web[]> ClubMemberListing_GetAsync(string uUserID, string iRecordSource, string ClubCode, string RepresentativeMembershipID);
    
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/ClubMemberListing_Get_WithZip", ReplyAction="http://tempuri.org/IMembershipLookupService/ClubMemberListing_Get_WithZipResponse")]
    [global::System.ServiceModel.FaultContractAttribute(typeof(System.Exception), Action="http://tempuri.org/IMembershipLookupService/ClubMemberListing_Get_WithZipExceptionF" +
        "ault", Name="Exception", Namespace="http://schemas.datacontract.org/2004/07/System")]
    AAUWebServices.Membership.MemberInformation_Public_Web[] ClubMemberListing_Get_WithZip(string uUserID, string iRecordSource, string ClubCode, string PrimaryRep_MemberID, string PrimaryRep_ZipCode);
    
    /// <summary>
    /// Task-based twin of ClubMemberListing_Get_WithZip; awaiting it yields the same array, and any
    /// service fault surfaces at the await.
    /// </summary>
    [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMembershipLookupService/ClubMemberListing_Get_WithZip", ReplyAction="http://tempuri.org/IMembershipLookupService/ClubMemberListing_Get_WithZipResponse")]
    System.Threading.Tasks.Task<AAUWebServices.Membership.MemberInformation_Public_Web[]> ClubMemberListing_Get_WithZipAsync(string uUserID, string iRecordSource, string ClubCode, string PrimaryRep_MemberID, string PrimaryRep_ZipCode);
}

#pragma warning restore 1591
