namespace AutoUpdater.WebData
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;

    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    public delegate void GetServiceNameCompletedEventHandler(object sender, GetServiceNameCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    public delegate void LoginCompletedEventHandler(object sender, LoginCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    public delegate void LogoutCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    public delegate void CheckForNewFileCompletedEventHandler(object sender, CheckForNewFileCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    public delegate void LoadDataCompletedEventHandler(object sender, LoadDataCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    public delegate void SaveFileDataCompletedEventHandler(object sender, SaveFileDataCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    public delegate void LoadFileDataCompletedEventHandler(object sender, LoadFileDataCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    public delegate void SaveFileCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    public delegate void RemoveFileCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "2.0.50727.1433")]
    public delegate void LogUpdateCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
}
