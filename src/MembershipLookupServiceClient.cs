using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using AAUWebServices.Membership;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class MembershipLookupServiceClient : System.ServiceModel.ClientBase<IMembershipLookupService>, IMembershipLookupService {
    
    public MembershipLookupServiceClient() {
    }
    
    public MembershipLookupServiceClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    public MembershipLookupServiceClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public MembershipLookupServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public MembershipLookupServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }
    
    public string Membership_Verify(string uUserID, string iRecordSource, string MembershipID, string ZipCode) {
        return base.Channel.Membership_Verify(uUserID, iRecordSource, MembershipID, ZipCode);
    }
    
    public System.Threading.Tasks.Task<string> Membership_VerifyAsync(string uUserID, string iRecordSource, string MembershipID, string ZipCode) {
        return base.Channel.Membership_VerifyAsync(uUserID, iRecordSource, MembershipID, ZipCode);
    }
    
    public string Membership_Verify_DOB(string uUserID, string iRecordSource, string MembershipID, string DOB) {
        return base.Channel.Membership_Verify_DOB(uUserID, iRecordSource, MembershipID, DOB);
    }
    
    public System.Threading.Tasks.Task<string> Membership_Verify_DOBAsync(string uUserID, string iRecordSource, string MembershipID, string DOB) {
        return base.Channel.Membership_Verify_DOBAsync(uUserID, iRecordSource, MembershipID, DOB);
    }
    
    public string Membership_Verify_LastName(string uUserID, string iRecordSource, string MembershipID, string LastName) {
        return base.Channel.Membership_Verify_LastName(uUserID, iRecordSource, MembershipID, LastName);
    }
    
    public System.Threading.Tasks.Task<string> Membership_Verify_LastNameAsync(string uUserID, string iRecordSource, string MembershipID, string LastName) {
        return base.Channel.Membership_Verify_LastNameAsync(uUserID, iRecordSource, MembershipID, LastName);
    }
    
    public MemberInformation_Public_Web[] MembershipInfo_Search_ByClubCode(string uUserID, string iRecordSource, string MembershipID, string ClubCode, string CategoryCode) {
        return base.Channel.MembershipInfo_Search_ByClubCode(uUserID, iRecordSource, MembershipID, ClubCode, CategoryCode);
    }
    
    public System.Threading.Tasks.Task<MemberInformation_Public_Web[]> MembershipInfo_Search_ByClubCodeAsync(string uUserID, string iRecordSource, string MembershipID, string ClubCode, string CategoryCode) {
        return base.Channel.MembershipInfo_Search_ByClubCodeAsync(uUserID, iRecordSource, MembershipID, ClubCode, CategoryCode);
    }
    
    public MemberInformation_Public_Web[] MembershipInfo_Search(string uUserID, string iRecordSource, string FirstName, string MiddleName, string LastName, string DOB, string ZipCode) {
        return base.Channel.MembershipInfo_Search(uUserID, iRecordSource, FirstName, MiddleName, LastName, DOB, ZipCode);
    }
    
    public System.Threading.Tasks.Task<MemberInformation_Public_Web[]> MembershipInfo_SearchAsync(string uUserID, string iRecordSource, string FirstName, string MiddleName, string LastName, string DOB, string ZipCode) {
        return base.Channel.MembershipInfo_SearchAsync(uUserID, iRecordSource, FirstName, MiddleName, LastName, DOB, ZipCode);
    }
    
    public MemberInformation_Public_Web MembershipInfo_Get(string uUserID, string iRecordSource, string MembershipID, string ZipCode) {
        return base.Channel.MembershipInfo_Get(uUserID, iRecordSource, MembershipID, ZipCode);
    }
    
    public System.Threading.Tasks.Task<MemberInformation_Public_Web> MembershipInfo_GetAsync(string uUserID, string iRecordSource, string MembershipID, string ZipCode) {
        return base.Channel.MembershipInfo_GetAsync(uUserID, iRecordSource, MembershipID, ZipCode);
    }
    
    public MemberInformation_Public_Web MembershipInfo_Get_DOB(string uUserID, string iRecordSource, string MembershipID, string DOB) {
        return base.Channel.MembershipInfo_Get_DOB(uUserID, iRecordSource, MembershipID, DOB);
    }
    
    public System.Threading.Tasks.Task<MemberInformation_Public_Web> MembershipInfo_Get_DOBAsync(string uUserID, string iRecordSource, string MembershipID, string DOB) {
        return base.Channel.MembershipInfo_Get_DOBAsync(uUserID, iRecordSource, MembershipID, DOB);
    }
    
    public MemberInformation_Public_Web MembershipInfo_Get_LastName(string uUserID, string iRecordSource, string MembershipID, string LastName) {
        return base.Channel.MembershipInfo_Get_LastName(uUserID, iRecordSource, MembershipID, LastName);
    }
    
    public System.Threading.Tasks.Task<MemberInformation_Public_Web> MembershipInfo_Get_LastNameAsync(string uUserID, string iRecordSource, string MembershipID, string LastName) {
        return base.Channel.MembershipInfo_Get_LastNameAsync(uUserID, iRecordSource, MembershipID, LastName);
    }
    
    public MemberInformation_Public_Web[] ClubMemberListing_Get(string uUserID, string iRecordSource, string ClubCode, string RepresentativeMembershipID) {
        return base.Channel.ClubMemberListing_Get(uUserID, iRecordSource, ClubCode, RepresentativeMembershipID);
    }
    
    public System.Threading.Tasks.Task<MemberInformation_Public_Web[]> ClubMemberListing_GetAsync(string uUserID, string iRecordSource, string ClubCode, string RepresentativeMembershipID) {
        return base.Channel.ClubMemberListing_GetAsync(uUserID, iRecordSource, ClubCode, RepresentativeMembershipID);
    }
    
    public MemberInformation_Public_Web[] ClubMemberListing_Get_WithZip(string uUserID, string iRecordSource, string ClubCode, string PrimaryRep_MemberID, string PrimaryRep_ZipCode) {
        return base.Channel.ClubMemberListing_Get_WithZip(uUserID, iRecordSource, ClubCode, PrimaryRep_MemberID, PrimaryRep_ZipCode);
    }
    
    public System.Threading.Tasks.Task<MemberInformation_Public_Web[]> ClubMemberListing_Get_WithZipAsync(string uUserID, string iRecordSource, string ClubCode, string PrimaryRep_MemberID, string PrimaryRep_ZipCode) {
        return base.Channel.ClubMemberListing_Get_WithZipAsync(uUserID, iRecordSource, ClubCode, PrimaryRep_MemberID, PrimaryRep_ZipCode);
    }
}
