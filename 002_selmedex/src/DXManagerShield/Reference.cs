namespace selmedex.DXManagerShield {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2612.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum ApiGender {
        
        Male,
        
        Female,
        
        NotSet,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2612.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum ApiStatusCode {
        
        ElementNotFound,
        
        PropertyIsNullorEmpty,
        
        InitFromXmlSuccessfull,
        
        InitFromXmlFailure,
        
        NoTaskDescription,
        
        KeyAlreadyExists,
        
        Successfull,
        
        WrongForeignKey,
        
        WrongEmployeeKey,
        
        WrongTaskForeignKey,
        
        WrongTourForeignKey,
        
        WrongTourTypeKey,
        
        WrongTaskDescriptionKey,
        
        SuccessfullySaved,
        
        ErrorAtSaving,
        
        Exception,
        
        InitFromDaoSuccessfull,
        
        InitFromDaoFailure,
        
        EntityIsNullOrEmpty,
        
        UpdateOnObject,
        
        DispositionFailed,
        
        ReverseDispositionFailed,
        
        EmployeeNotPushable,
        
        WrongObjectId,
        
        WrongSlotObjectId,
        
        AlreadyAssigned,
        
        InterfaceConfirmedFailed,
        
        SuccesfullyDeleted,
        
        ErrorAtDeleting,
        
        ErrorAtCancel,
        
        SlotIsAlreadyRunning,
        
        EmptyEmployeeKey,
        
        WrongCustomerKey,
        
        WrongVehicleKey,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.2612.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum ApiStatusLevel {
        
        Info,
        
        Warning,
        
        Error,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2558.0")]
    public delegate void AuthenticateCompletedEventHandler(object sender, AuthenticateCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2558.0")]
    public delegate void ImportSafetyLogCompletedEventHandler(object sender, ImportSafetyLogCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2558.0")]
    public delegate void GetEmployeesCompletedEventHandler(object sender, GetEmployeesCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.2558.0")]
    public delegate void LogOutCompletedEventHandler(object sender, LogOutCompletedEventArgs e);
}
