namespace AAUWebServices.Membership {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MemberInformation_Public_Web", Namespace="http://schemas.datacontract.org/2004/07/AAUWebServices.Membership")]
    public class MemberInformation_Public_Web : AddressDetails {
        
        private string AssociationCodeField;
        
        private string Authorized_FirstNameField;
        
        private string Authorized_LastNameField;
        
        private string Authorized_MiddleNameField;
        
        private string CategoryCodeField;
        
        private string ClubCodeField;
        
        private int CompetingAgeField;
        
        private System.Nullable<System.DateTime> DateOfBirthField;
        
        private string EmailAddressField;
        
        private string FirstNameField;
        
        private string FullNameField;
        
        private string GenderField;
        
        private string InsuranceTypeField;
        
        private string LastNameField;
        
        private string MembershipIDField;
        
        private string MembershipTermEndingYearField;
        
        private string MiddleNameField;
        
        private string PhoneField;
        
        private string PrimarySportCodeField;
        
        private string ProgramCodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AssociationCode {
            get {
                return this.AssociationCodeField;
            }
            set {
                this.AssociationCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Authorized_FirstName {
            get {
                return this.Authorized_FirstNameField;
            }
            set {
                this.Authorized_FirstNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Authorized_LastName {
            get {
                return this.Authorized_LastNameField;
            }
            set {
                this.Authorized_LastNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Authorized_MiddleName {
            get {
                return this.Authorized_MiddleNameField;
            }
            set {
                this.Authorized_MiddleNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CategoryCode {
            get {
                return this.CategoryCodeField;
            }
            set {
                this.CategoryCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ClubCode {
            get {
                return this.ClubCodeField;
            }
            set {
                this.ClubCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CompetingAge {
            get {
                return this.CompetingAgeField;
            }
            set {
                this.CompetingAgeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> DateOfBirth {
            get {
                return this.DateOfBirthField;
            }
            set {
                this.DateOfBirthField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmailAddress {
            get {
                return this.EmailAddressField;
            }
            set {
                this.EmailAddressField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FirstName {
            get {
                return this.FirstNameField;
            }
            set {
                this.FirstNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FullName {
            get {
                return this.FullNameField;
            }
            set {
                this.FullNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Gender {
            get {
                return this.GenderField;
            }
            set {
                this.GenderField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InsuranceType {
            get {
                return this.InsuranceTypeField;
            }
            set {
                this.InsuranceTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LastName {
            get {
                return this.LastNameField;
            }
            set {
                this.LastNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MembershipID {
            get {
                return this.MembershipIDField;
            }
            set {
                this.MembershipIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MembershipTermEndingYear {
            get {
                return this.MembershipTermEndingYearField;
            }
            set {
                this.MembershipTermEndingYearField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MiddleName {
            get {
                return this.MiddleNameField;
            }
            set {
                this.MiddleNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Phone {
            get {
                return this.PhoneField;
            }
            set {
                this.PhoneField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PrimarySportCode {
            get {
                return this.PrimarySportCodeField;
            }
            set {
                this.PrimarySportCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ProgramCode {
            get {
                return this.ProgramCodeField;
            }
            set {
                this.ProgramCodeField = value;
            }
        }
    }
}
