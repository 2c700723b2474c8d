namespace farma2sql.farmadatiM2 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetDataSet_Output", Namespace="http://schemas.datacontract.org/2004/07/FDIWebServices")]
    public class GetDataSet_Output : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] ByteListFileField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CodEsitoField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescEsitoField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OutputValueField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] ByteListFile {
            get {
                return this.ByteListFileField;
            }
            set {
                if ((object.ReferenceEquals(this.ByteListFileField, value) != true)) {
                    this.ByteListFileField = value;
                    this.RaisePropertyChanged("ByteListFile");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CodEsito {
            get {
                return this.CodEsitoField;
            }
            set {
                if ((object.ReferenceEquals(this.CodEsitoField, value) != true)) {
                    this.CodEsitoField = value;
                    this.RaisePropertyChanged("CodEsito");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DescEsito {
            get {
                return this.DescEsitoField;
            }
            set {
                if ((object.ReferenceEquals(this.DescEsitoField, value) != true)) {
                    this.DescEsitoField = value;
                    this.RaisePropertyChanged("DescEsito");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OutputValue {
            get {
                return this.OutputValueField;
            }
            set {
                if ((object.ReferenceEquals(this.OutputValueField, value) != true)) {
                    this.OutputValueField = value;
                    this.RaisePropertyChanged("OutputValue");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetDataSetChanges_Output", Namespace="http://schemas.datacontract.org/2004/07/FDIWebServices")]
    public class GetDataSetChanges_Output : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] ByteListFileField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CodEsitoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescEsitoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int NumRecordsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OutputValueField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] ByteListFile {
            get {
                return this.ByteListFileField;
            }
            set {
                if ((object.ReferenceEquals(this.ByteListFileField, value) != true)) {
                    this.ByteListFileField = value;
                    this.RaisePropertyChanged("ByteListFile");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CodEsito {
            get {
                return this.CodEsitoField;
            }
            set {
                if ((object.ReferenceEquals(this.CodEsitoField, value) != true)) {
                    this.CodEsitoField = value;
                    this.RaisePropertyChanged("CodEsito");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DescEsito {
            get {
                return this.DescEsitoField;
            }
            set {
                if ((object.ReferenceEquals(this.DescEsitoField, value) != true)) {
                    this.DescEsitoField = value;
                    this.RaisePropertyChanged("DescEsito");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int NumRecords {
            get {
                return this.NumRecordsField;
            }
            set {
                if ((this.NumRecordsField.Equals(value) != true)) {
                    this.NumRecordsField = value;
                    this.RaisePropertyChanged("NumRecords");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OutputValue {
            get {
                return this.OutputValueField;
            }
            set {
                if ((object.ReferenceEquals(this.OutputValueField, value) != true)) {
                    this.OutputValueField = value;
                    this.RaisePropertyChanged("OutputValue");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetEnabledDataSet_Output", Namespace="http://schemas.datacontract.org/2004/07/FDIWebServices")]
    public class GetEnabledDataSet_Output : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CodEsitoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescEsitoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private farma2sql.farmadatiM2.SetDati[] SetDatiAbilitatiField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CodEsito {
            get {
                return this.CodEsitoField;
            }
            set {
                if ((object.ReferenceEquals(this.CodEsitoField, value) != true)) {
                    this.CodEsitoField = value;
                    this.RaisePropertyChanged("CodEsito");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DescEsito {
            get {
                return this.DescEsitoField;
            }
            set {
                if ((object.ReferenceEquals(this.DescEsitoField, value) != true)) {
                    this.DescEsitoField = value;
                    this.RaisePropertyChanged("DescEsito");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public farma2sql.farmadatiM2.SetDati[] SetDatiAbilitati {
            get {
                return this.SetDatiAbilitatiField;
            }
            set {
                if ((object.ReferenceEquals(this.SetDatiAbilitatiField, value) != true)) {
                    this.SetDatiAbilitatiField = value;
                    this.RaisePropertyChanged("SetDatiAbilitati");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SetDati", Namespace="http://schemas.datacontract.org/2004/07/FDIWebServices")]
    public class SetDati : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescriptionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KeyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int SchemaCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UrlNewsField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.DescriptionField, value) != true)) {
                    this.DescriptionField = value;
                    this.RaisePropertyChanged("Description");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Key {
            get {
                return this.KeyField;
            }
            set {
                if ((object.ReferenceEquals(this.KeyField, value) != true)) {
                    this.KeyField = value;
                    this.RaisePropertyChanged("Key");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SchemaCode {
            get {
                return this.SchemaCodeField;
            }
            set {
                if ((this.SchemaCodeField.Equals(value) != true)) {
                    this.SchemaCodeField = value;
                    this.RaisePropertyChanged("SchemaCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UrlNews {
            get {
                return this.UrlNewsField;
            }
            set {
                if ((object.ReferenceEquals(this.UrlNewsField, value) != true)) {
                    this.UrlNewsField = value;
                    this.RaisePropertyChanged("UrlNews");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetSchemaDataSet_Output", Namespace="http://schemas.datacontract.org/2004/07/FDIWebServices")]
    public class GetSchemaDataSet_Output : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CodEsitoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescEsitoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private farma2sql.farmadatiM2.Field[] FieldsField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CodEsito {
            get {
                return this.CodEsitoField;
            }
            set {
                if ((object.ReferenceEquals(this.CodEsitoField, value) != true)) {
                    this.CodEsitoField = value;
                    this.RaisePropertyChanged("CodEsito");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DescEsito {
            get {
                return this.DescEsitoField;
            }
            set {
                if ((object.ReferenceEquals(this.DescEsitoField, value) != true)) {
                    this.DescEsitoField = value;
                    this.RaisePropertyChanged("DescEsito");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public farma2sql.farmadatiM2.Field[] Fields {
            get {
                return this.FieldsField;
            }
            set {
                if ((object.ReferenceEquals(this.FieldsField, value) != true)) {
                    this.FieldsField = value;
                    this.RaisePropertyChanged("Fields");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Field", Namespace="http://schemas.datacontract.org/2004/07/FDIWebServices")]
    public class Field : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescriptionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IdNumField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KeyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LengthField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TypeField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.DescriptionField, value) != true)) {
                    this.DescriptionField = value;
                    this.RaisePropertyChanged("Description");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int IdNum {
            get {
                return this.IdNumField;
            }
            set {
                if ((this.IdNumField.Equals(value) != true)) {
                    this.IdNumField = value;
                    this.RaisePropertyChanged("IdNum");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Key {
            get {
                return this.KeyField;
            }
            set {
                if ((object.ReferenceEquals(this.KeyField, value) != true)) {
                    this.KeyField = value;
                    this.RaisePropertyChanged("Key");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Length {
            get {
                return this.LengthField;
            }
            set {
                if ((object.ReferenceEquals(this.LengthField, value) != true)) {
                    this.LengthField = value;
                    this.RaisePropertyChanged("Length");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Type {
            get {
                return this.TypeField;
            }
            set {
                if ((object.ReferenceEquals(this.TypeField, value) != true)) {
                    this.TypeField = value;
                    this.RaisePropertyChanged("Type");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="https://webservices.farmadati.it", ConfigurationName="farmadatiM2.FarmadatiItaliaWebServicesM2")]
    public interface FarmadatiItaliaWebServicesM2 {
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetEnabledDataSet", ReplyAction="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetEnabledDataSetRespons" +
            "e")]
        farmadatiM2.GetEnabledDataSet_Output GetEnabledDataSet(string Username, string Password);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetEnabledDataSet", ReplyAction="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetEnabledDataSetRespons" +
            "e")]
        System.Threading.Tasks.Task<farmadatiM2.GetEnabledDataSet_Output> GetEnabledDataSetAsync(string Username, string Password);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetSchemaDataSet", ReplyAction="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetSchemaDataSetRespo" +
            "nse")]
        farmadatiM2.GetSchemaDataSet_Output GetSchemaDataSet(string Username, string Password, string CodiceSetDati, bool TracciatoVar);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetSchemaDataSet", ReplyAction="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetSchemaDataSetRespo" +
            "nse")]
        System.Threading.Tasks.Task<farmadatiM2.GetSchemaDataSet_Output> GetSchemaDataSetAsync(string Username, string Password, string CodiceSetDati, bool TracciatoVar);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetDataSet", ReplyAction="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetDataSetResponse")]
        farmadatiM2.GetDataSet_Output GetDataSet(string Username, string Password, string CodiceSetDati, string Modalita, int PageN);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetDataSet", ReplyAction="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetDataSetResponse")]
        System.Threading.Tasks.Task<farmadatiM2.GetDataSet_Output> GetDataSetAsync(string Username, string Password, string CodiceSetDati, string Modalita, int PageN);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetDataSetChanges", ReplyAction="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetDataSetChangesRespo" +
            "nse")]
        farmadatiM2.GetDataSetChanges_Output GetDataSetChanges(string Username, string Password, string CodiceSetDati, string DataIstanza, string Modalita, int PageN, int PagingN);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetDataSetChanges", ReplyAction="https://webservices.farmadati.it/FarmadatiItaliaWebServicesM2/GetDataSetChangesRespo" +
            "nse")]
        System.Threading.Tasks.Task<farmadatiM2.GetDataSetChanges_Output> GetDataSetChangesAsync(string Username, string Password, string CodiceSetDati, string DataIstanza, string Modalita, int PageN, int PagingN);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class FarmadatiItaliaWebServicesM2Client : System.ServiceModel.ClientBase<farmadatiM2.FarmadatiItaliaWebServicesM2>, farmadatiM2.FarmadatiItaliaWebServicesM2 {
        
        public FarmadatiItaliaWebServicesM2Client() {
        }
        
        public FarmadatiItaliaWebServicesM2Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public FarmadatiItaliaWebServicesM2Client(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FarmadatiItaliaWebServicesM2Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FarmadatiItaliaWebServicesM2Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public farmadatiM2.GetEnabledDataSet_Output GetEnabledDataSet(string Username, string Password) {
            return base.Channel.GetEnabledDataSet(Username, Password);
        }
        
        public System.Threading.Tasks.Task<farmadatiM2.GetEnabledDataSet_Output> GetEnabledDataSetAsync(string Username, string Password) {
            return base.Channel.GetEnabledDataSetAsync(Username, Password);
        }
        
        public farmadatiM2.GetSchemaDataSet_Output GetSchemaDataSet(string Username, string Password, string CodiceSetDati, bool TracciatoVar) {
            return base.Channel.GetSchemaDataSet(Username, Password, CodiceSetDati, TracciatoVar);
        }
        
        public System.Threading.Tasks.Task<farmadatiM2.GetSchemaDataSet_Output> GetSchemaDataSetAsync(string Username, string Password, string CodiceSetDati, bool TracciatoVar) {
            return base.Channel.GetSchemaDataSetAsync(Username, Password, CodiceSetDati, TracciatoVar);
        }
        
        public farmadatiM2.GetDataSet_Output GetDataSet(string Username, string Password, string CodiceSetDati, string Modalita, int PageN) {
            return base.Channel.GetDataSet(Username, Password, CodiceSetDati, Modalita, PageN);
        }
        
        public System.Threading.Tasks.Task<farmadatiM2.GetDataSet_Output> GetDataSetAsync(string Username, string Password, string CodiceSetDati, string Modalita, int PageN) {
            return base.Channel.GetDataSetAsync(Username, Password, CodiceSetDati, Modalita, PageN);
        }
        
        public farmadatiM2.GetDataSetChanges_Output GetDataSetChanges(string Username, string Password, string CodiceSetDati, string DataIstanza, string Modalita, int PageN, int PagingN) {
            return base.Channel.GetDataSetChanges(Username, Password, CodiceSetDati, DataIstanza, Modalita, PageN, PagingN);
        }
        
        public System.Threading.Tasks.Task<farmadatiM2.GetDataSetChanges_Output> GetDataSetChangesAsync(string Username, string Password, string CodiceSetDati, string DataIstanza, string Modalita, int PageN, int PagingN) {
            return base.Channel.GetDataSetChangesAsync(Username, Password, CodiceSetDati, DataIstanza, Modalita, PageN, PagingN);
        }
    }
}
