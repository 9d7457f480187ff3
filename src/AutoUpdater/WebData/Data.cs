namespace AutoUpdater.WebData
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using AutoUpdater.Properties;

    /// <summary>
    /// AutoUpdates0100 網路服務的用戶端
    /// </summary>
    [GeneratedCode("System.Web.Services", "2.0.50727.1433"), DebuggerStepThrough, DesignerCategory("code"), WebServiceBinding(Name = "AutoUpdates0100Soap", Namespace = "http://tempuri.org/")]
    public class Data : SoapHttpClientProtocol
    {
        public Data()
        {
            this.Url = Settings.Default.AutoUpdater_WebData_Data;
        }

        [SoapDocumentMethod("http://tempuri.org/CheckForNewFile", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DateTime CheckForNewFile(string sessionId, string fileName)
        {
            return (DateTime) base.Invoke("CheckForNewFile", new object[] { sessionId, fileName })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/LoadFileData", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet LoadFileData(string sessionId, string module)
        {
            return (DataSet) base.Invoke("LoadFileData", new object[] { sessionId, module })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/LogUpdate", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void LogUpdate(string sessionId, string[] data)
        {
            base.Invoke("LogUpdate", new object[] { sessionId, data });
        }
    }

    public class GetServiceNameCompletedEventArgs : EventArgs
    {
    }

    public class LoginCompletedEventArgs : EventArgs
    {
    }

    public class CheckForNewFileCompletedEventArgs : EventArgs
    {
    }

    public class LoadDataCompletedEventArgs : EventArgs
    {
    }

    public class SaveFileDataCompletedEventArgs : EventArgs
    {
    }

    public class LoadFileDataCompletedEventArgs : EventArgs
    {
    }
}
