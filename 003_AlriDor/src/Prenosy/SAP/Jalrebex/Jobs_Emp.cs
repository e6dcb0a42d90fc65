namespace AlriDor.Prenosy.SAP.Jalrebex {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EmployeesEmployeeUser {
        
        private string isActiveField;
        
        private string usernameField;
        
        private string isManagerField;
        
        private string employeeManagerField;
        
        private string oNBField;
        
        /// <remarks/>
        public string IsActive {
            get {
                return this.isActiveField;
            }
            set {
                this.isActiveField = value;
            }
        }
        
        /// <remarks/>
        public string Username {
            get {
                return this.usernameField;
            }
            set {
                this.usernameField = value;
            }
        }
        
        /// <remarks/>
        public string IsManager {
            get {
                return this.isManagerField;
            }
            set {
                this.isManagerField = value;
            }
        }
        
        /// <remarks/>
        public string EmployeeManager {
            get {
                return this.employeeManagerField;
            }
            set {
                this.employeeManagerField = value;
            }
        }
        
        /// <remarks/>
        public string ONB {
            get {
                return this.oNBField;
            }
            set {
                this.oNBField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EmployeesEmployeeEmpCompensation {
        
        private string jalrebexListField;
        
        private string payInstanceField;
        
        private string notesField;
        
        private string benefitsGroupField;
        
        private string payFrequencyField;
        
        private string startDateField;
        
        /// <remarks/>
        public string JalrebexList {
            get {
                return this.jalrebexListField;
            }
            set {
                this.jalrebexListField = value;
            }
        }
        
        /// <remarks/>
        public string PayInstance {
            get {
                return this.payInstanceField;
            }
            set {
                this.payInstanceField = value;
            }
        }
        
        /// <remarks/>
        public string Notes {
            get {
                return this.notesField;
            }
            set {
                this.notesField = value;
            }
        }
        
        /// <remarks/>
        public string BenefitsGroup {
            get {
                return this.benefitsGroupField;
            }
            set {
                this.benefitsGroupField = value;
            }
        }
        
        /// <remarks/>
        public string PayFrequency {
            get {
                return this.payFrequencyField;
            }
            set {
                this.payFrequencyField = value;
            }
        }
        
        /// <remarks/>
        public string StartDate {
            get {
                return this.startDateField;
            }
            set {
                this.startDateField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EmployeesEmployeeEmpPayCompRecurring {
        
        private string currencyField;
        
        private string frequencyField;
        
        private string payComponentField;
        
        private string amountField;
        
        private string startDateField;
        
        /// <remarks/>
        public string Currency {
            get {
                return this.currencyField;
            }
            set {
                this.currencyField = value;
            }
        }
        
        /// <remarks/>
        public string Frequency {
            get {
                return this.frequencyField;
            }
            set {
                this.frequencyField = value;
            }
        }
        
        /// <remarks/>
        public string PayComponent {
            get {
                return this.payComponentField;
            }
            set {
                this.payComponentField = value;
            }
        }
        
        /// <remarks/>
        public string Amount {
            get {
                return this.amountField;
            }
            set {
                this.amountField = value;
            }
        }
        
        /// <remarks/>
        public string StartDate {
            get {
                return this.startDateField;
            }
            set {
                this.startDateField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EmployeesEmployeePerAddressDEFLT {
        
        private string careOfField;
        
        private string houseNumberField;
        
        private string streetAndNumberField;
        
        private string addressLine1Field;
        
        private string streetField;
        
        private string furtherAddressInformationField;
        
        private string complementaryAddress1Field;
        
        private string addressLine2Field;
        
        private string buildingNameField;
        
        private string extraAddressLineField;
        
        private string complementaryAddress2Field;
        
        private string buildingField;
        
        private string apartmentField;
        
        private string cantonField;
        
        private string staircaseField;
        
        private string localityField;
        
        private string orientationNumberField;
        
        private string floorLevelField;
        
        private string doorField;
        
        private string cityDistrictField;
        
        private string districtField;
        
        private string streetNameField;
        
        private string streetTypeField;
        
        private string addressTypeField;
        
        private string cityField;
        
        private string countryField;
        
        private string countyField;
        
        private string provinceField;
        
        private string stateField;
        
        private string startDateField;
        
        private string postalCodeField;
        
        private string bisTerField;
        
        private string additionalCityField;
        
        /// <remarks/>
        public string CareOf {
            get {
                return this.careOfField;
            }
            set {
                this.careOfField = value;
            }
        }
        
        /// <remarks/>
        public string HouseNumber {
            get {
                return this.houseNumberField;
            }
            set {
                this.houseNumberField = value;
            }
        }
        
        /// <remarks/>
        public string StreetAndNumber {
            get {
                return this.streetAndNumberField;
            }
            set {
                this.streetAndNumberField = value;
            }
        }
        
        /// <remarks/>
        public string AddressLine1 {
            get {
                return this.addressLine1Field;
            }
            set {
                this.addressLine1Field = value;
            }
        }
        
        /// <remarks/>
        public string Street {
            get {
                return this.streetField;
            }
            set {
                this.streetField = value;
            }
        }
        
        /// <remarks/>
        public string FurtherAddressInformation {
            get {
                return this.furtherAddressInformationField;
            }
            set {
                this.furtherAddressInformationField = value;
            }
        }
        
        /// <remarks/>
        public string ComplementaryAddress1 {
            get {
                return this.complementaryAddress1Field;
            }
            set {
                this.complementaryAddress1Field = value;
            }
        }
        
        /// <remarks/>
        public string AddressLine2 {
            get {
                return this.addressLine2Field;
            }
            set {
                this.addressLine2Field = value;
            }
        }
        
        /// <remarks/>
        public string BuildingName {
            get {
                return this.buildingNameField;
            }
            set {
                this.buildingNameField = value;
            }
        }
        
        /// <remarks/>
        public string ExtraAddressLine {
            get {
                return this.extraAddressLineField;
            }
            set {
                this.extraAddressLineField = value;
            }
        }
        
        /// <remarks/>
        public string ComplementaryAddress2 {
            get {
                return this.complementaryAddress2Field;
            }
            set {
                this.complementaryAddress2Field = value;
            }
        }
        
        /// <remarks/>
        public string Building {
            get {
                return this.buildingField;
            }
            set {
                this.buildingField = value;
            }
        }
        
        /// <remarks/>
        public string Apartment {
            get {
                return this.apartmentField;
            }
            set {
                this.apartmentField = value;
            }
        }
        
        /// <remarks/>
        public string Canton {
            get {
                return this.cantonField;
            }
            set {
                this.cantonField = value;
            }
        }
        
        /// <remarks/>
        public string Staircase {
            get {
                return this.staircaseField;
            }
            set {
                this.staircaseField = value;
            }
        }
        
        /// <remarks/>
        public string Locality {
            get {
                return this.localityField;
            }
            set {
                this.localityField = value;
            }
        }
        
        /// <remarks/>
        public string OrientationNumber {
            get {
                return this.orientationNumberField;
            }
            set {
                this.orientationNumberField = value;
            }
        }
        
        /// <remarks/>
        public string FloorLevel {
            get {
                return this.floorLevelField;
            }
            set {
                this.floorLevelField = value;
            }
        }
        
        /// <remarks/>
        public string Door {
            get {
                return this.doorField;
            }
            set {
                this.doorField = value;
            }
        }
        
        /// <remarks/>
        public string CityDistrict {
            get {
                return this.cityDistrictField;
            }
            set {
                this.cityDistrictField = value;
            }
        }
        
        /// <remarks/>
        public string District {
            get {
                return this.districtField;
            }
            set {
                this.districtField = value;
            }
        }
        
        /// <remarks/>
        public string StreetName {
            get {
                return this.streetNameField;
            }
            set {
                this.streetNameField = value;
            }
        }
        
        /// <remarks/>
        public string StreetType {
            get {
                return this.streetTypeField;
            }
            set {
                this.streetTypeField = value;
            }
        }
        
        /// <remarks/>
        public string AddressType {
            get {
                return this.addressTypeField;
            }
            set {
                this.addressTypeField = value;
            }
        }
        
        /// <remarks/>
        public string City {
            get {
                return this.cityField;
            }
            set {
                this.cityField = value;
            }
        }
        
        /// <remarks/>
        public string Country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
            }
        }
        
        /// <remarks/>
        public string County {
            get {
                return this.countyField;
            }
            set {
                this.countyField = value;
            }
        }
        
        /// <remarks/>
        public string Province {
            get {
                return this.provinceField;
            }
            set {
                this.provinceField = value;
            }
        }
        
        /// <remarks/>
        public string State {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
            }
        }
        
        /// <remarks/>
        public string StartDate {
            get {
                return this.startDateField;
            }
            set {
                this.startDateField = value;
            }
        }
        
        /// <remarks/>
        public string PostalCode {
            get {
                return this.postalCodeField;
            }
            set {
                this.postalCodeField = value;
            }
        }
        
        /// <remarks/>
        public string BisTer {
            get {
                return this.bisTerField;
            }
            set {
                this.bisTerField = value;
            }
        }
        
        /// <remarks/>
        public string AdditionalCity {
            get {
                return this.additionalCityField;
            }
            set {
                this.additionalCityField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EmployeesEmployeePerEmergencyContacts {
        
        private string phoneField;
        
        private string emailField;
        
        private string altPhoneField;
        
        private string relationshipField;
        
        private string ifOtherTypeRelationshipField;
        
        private string last_FirstNameField;
        
        private string genderField;
        
        private string primaryFlagField;
        
        /// <remarks/>
        public string Phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
        
        /// <remarks/>
        public string Email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        /// <remarks/>
        public string AltPhone {
            get {
                return this.altPhoneField;
            }
            set {
                this.altPhoneField = value;
            }
        }
        
        /// <remarks/>
        public string Relationship {
            get {
                return this.relationshipField;
            }
            set {
                this.relationshipField = value;
            }
        }
        
        /// <remarks/>
        public string IfOtherTypeRelationship {
            get {
                return this.ifOtherTypeRelationshipField;
            }
            set {
                this.ifOtherTypeRelationshipField = value;
            }
        }
        
        /// <remarks/>
        public string Last_FirstName {
            get {
                return this.last_FirstNameField;
            }
            set {
                this.last_FirstNameField = value;
            }
        }
        
        /// <remarks/>
        public string Gender {
            get {
                return this.genderField;
            }
            set {
                this.genderField = value;
            }
        }
        
        /// <remarks/>
        public string PrimaryFlag {
            get {
                return this.primaryFlagField;
            }
            set {
                this.primaryFlagField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EmployeesEmployeeCust_DriverLicDetails {
        
        private string countryField;
        
        private string driverLicenseClassField;
        
        private string driverLicenseClassFRAField;
        
        private string licenseNumberField;
        
        private string issuingAuthorityField;
        
        private string issueDateField;
        
        private string expiryDateField;
        
        /// <remarks/>
        public string Country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
            }
        }
        
        /// <remarks/>
        public string DriverLicenseClass {
            get {
                return this.driverLicenseClassField;
            }
            set {
                this.driverLicenseClassField = value;
            }
        }
        
        /// <remarks/>
        public string DriverLicenseClassFRA {
            get {
                return this.driverLicenseClassFRAField;
            }
            set {
                this.driverLicenseClassFRAField = value;
            }
        }
        
        /// <remarks/>
        public string LicenseNumber {
            get {
                return this.licenseNumberField;
            }
            set {
                this.licenseNumberField = value;
            }
        }
        
        /// <remarks/>
        public string IssuingAuthority {
            get {
                return this.issuingAuthorityField;
            }
            set {
                this.issuingAuthorityField = value;
            }
        }
        
        /// <remarks/>
        public string IssueDate {
            get {
                return this.issueDateField;
            }
            set {
                this.issueDateField = value;
            }
        }
        
        /// <remarks/>
        public string ExpiryDate {
            get {
                return this.expiryDateField;
            }
            set {
                this.expiryDateField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EmployeesEmployeeEmpWorkPermit {
        
        private string countryField;
        
        private string documentTypeField;
        
        private string documentTitleField;
        
        private string documentNumberField;
        
        private string issueDateField;
        
        private string expiryDateField;
        
        private string issuePlaceField;
        
        private string issuingAuthorityField;
        
        private string validatedField;
        
        /// <remarks/>
        public string Country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
            }
        }
        
        /// <remarks/>
        public string DocumentType {
            get {
                return this.documentTypeField;
            }
            set {
                this.documentTypeField = value;
            }
        }
        
        /// <remarks/>
        public string DocumentTitle {
            get {
                return this.documentTitleField;
            }
            set {
                this.documentTitleField = value;
            }
        }
        
        /// <remarks/>
        public string DocumentNumber {
            get {
                return this.documentNumberField;
            }
            set {
                this.documentNumberField = value;
            }
        }
        
        /// <remarks/>
        public string IssueDate {
            get {
                return this.issueDateField;
            }
            set {
                this.issueDateField = value;
            }
        }
        
        /// <remarks/>
        public string ExpiryDate {
            get {
                return this.expiryDateField;
            }
            set {
                this.expiryDateField = value;
            }
        }
        
        /// <remarks/>
        public string IssuePlace {
            get {
                return this.issuePlaceField;
            }
            set {
                this.issuePlaceField = value;
            }
        }
        
        /// <remarks/>
        public string IssuingAuthority {
            get {
                return this.issuingAuthorityField;
            }
            set {
                this.issuingAuthorityField = value;
            }
        }
        
        /// <remarks/>
        public string Validated {
            get {
                return this.validatedField;
            }
            set {
                this.validatedField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EmployeesEmployeeEmpJobRelationships {
        
        private string startDateField;
        
        private string relationshipTypeField;
        
        private string relationUserIdField;
        
        private string hRREmailField;
        
        private string isRelationUserIdActiveField;
        
        /// <remarks/>
        public string StartDate {
            get {
                return this.startDateField;
            }
            set {
                this.startDateField = value;
            }
        }
        
        /// <remarks/>
        public string RelationshipType {
            get {
                return this.relationshipTypeField;
            }
            set {
                this.relationshipTypeField = value;
            }
        }
        
        /// <remarks/>
        public string RelationUserId {
            get {
                return this.relationUserIdField;
            }
            set {
                this.relationUserIdField = value;
            }
        }
        
        /// <remarks/>
        public string HRREmail {
            get {
                return this.hRREmailField;
            }
            set {
                this.hRREmailField = value;
            }
        }
        
        /// <remarks/>
        public string IsRelationUserIdActive {
            get {
                return this.isRelationUserIdActiveField;
            }
            set {
                this.isRelationUserIdActiveField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EmployeesEmployeeCust_OrdreCompDetails {
        
        private string compagnonOrderField;
        
        private string startDateField;
        
        private string endDateField;
        
        private string endReasonField;
        
        /// <remarks/>
        public string CompagnonOrder {
            get {
                return this.compagnonOrderField;
            }
            set {
                this.compagnonOrderField = value;
            }
        }
        
        /// <remarks/>
        public string StartDate {
            get {
                return this.startDateField;
            }
            set {
                this.startDateField = value;
            }
        }
        
        /// <remarks/>
        public string EndDate {
            get {
                return this.endDateField;
            }
            set {
                this.endDateField = value;
            }
        }
        
        /// <remarks/>
        public string EndReason {
            get {
                return this.endReasonField;
            }
            set {
                this.endReasonField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EmployeesEmployeePerNationalId {
        
        private string countryField;
        
        private string nationalIDCardTypeField;
        
        private string nationalIDField;
        
        private string isPrimaryField;
        
        /// <remarks/>
        public string Country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
            }
        }
        
        /// <remarks/>
        public string NationalIDCardType {
            get {
                return this.nationalIDCardTypeField;
            }
            set {
                this.nationalIDCardTypeField = value;
            }
        }
        
        /// <remarks/>
        public string NationalID {
            get {
                return this.nationalIDField;
            }
            set {
                this.nationalIDField = value;
            }
        }
        
        /// <remarks/>
        public string IsPrimary {
            get {
                return this.isPrimaryField;
            }
            set {
                this.isPrimaryField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EmployeesEmployeeEmpGlobalAssignment {
        
        private string customStringFieldField;
        
        private string startDateField;
        
        private string plannedEndDateField;
        
        private string assignmentTypeField;
        
        /// <remarks/>
        public string CustomStringField {
            get {
                return this.customStringFieldField;
            }
            set {
                this.customStringFieldField = value;
            }
        }
        
        /// <remarks/>
        public string StartDate {
            get {
                return this.startDateField;
            }
            set {
                this.startDateField = value;
            }
        }
        
        /// <remarks/>
        public string PlannedEndDate {
            get {
                return this.plannedEndDateField;
            }
            set {
                this.plannedEndDateField = value;
            }
        }
        
        /// <remarks/>
        public string AssignmentType {
            get {
                return this.assignmentTypeField;
            }
            set {
                this.assignmentTypeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EmployeesEmployeeEmployeeTime {
        
        private string approvalStatusField;
        
        private string timeTypeField;
        
        private string startDateField;
        
        private string gAEndDateField;
        
        private string quantityInDaysField;
        
        private string commentField;
        
        private string expectedReturnDateField;
        
        /// <remarks/>
        public string ApprovalStatus {
            get {
                return this.approvalStatusField;
            }
            set {
                this.approvalStatusField = value;
            }
        }
        
        /// <remarks/>
        public string TimeType {
            get {
                return this.timeTypeField;
            }
            set {
                this.timeTypeField = value;
            }
        }
        
        /// <remarks/>
        public string StartDate {
            get {
                return this.startDateField;
            }
            set {
                this.startDateField = value;
            }
        }
        
        /// <remarks/>
        public string GAEndDate {
            get {
                return this.gAEndDateField;
            }
            set {
                this.gAEndDateField = value;
            }
        }
        
        /// <remarks/>
        public string QuantityInDays {
            get {
                return this.quantityInDaysField;
            }
            set {
                this.quantityInDaysField = value;
            }
        }
        
        /// <remarks/>
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }
        
        /// <remarks/>
        public string ExpectedReturnDate {
            get {
                return this.expectedReturnDateField;
            }
            set {
                this.expectedReturnDateField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class EmployeesEmployeeAffectation {
        
        private string affectationEndDateField;
        
        private string businessUnitField;
        
        private string legalEntityField;
        
        private string localDataField;
        
        private string payInstanceField;
        
        private string eventField;
        
        private string eventReasonField;
        
        private string affectationStartDateField;
        
        /// <remarks/>
        public string AffectationEndDate {
            get {
                return this.affectationEndDateField;
            }
            set {
                this.affectationEndDateField = value;
            }
        }
        
        /// <remarks/>
        public string BusinessUnit {
            get {
                return this.businessUnitField;
            }
            set {
                this.businessUnitField = value;
            }
        }
        
        /// <remarks/>
        public string LegalEntity {
            get {
                return this.legalEntityField;
            }
            set {
                this.legalEntityField = value;
            }
        }
        
        /// <remarks/>
        public string LocalData {
            get {
                return this.localDataField;
            }
            set {
                this.localDataField = value;
            }
        }
        
        /// <remarks/>
        public string PayInstance {
            get {
                return this.payInstanceField;
            }
            set {
                this.payInstanceField = value;
            }
        }
        
        /// <remarks/>
        public string Event {
            get {
                return this.eventField;
            }
            set {
                this.eventField = value;
            }
        }
        
        /// <remarks/>
        public string EventReason {
            get {
                return this.eventReasonField;
            }
            set {
                this.eventReasonField = value;
            }
        }
        
        /// <remarks/>
        public string AffectationStartDate {
            get {
                return this.affectationStartDateField;
            }
            set {
                this.affectationStartDateField = value;
            }
        }
    }
}
