<%@ WebService Language="C#" Class="AutoUpdates0100" %>
// Stand-in for the maker's AutoUpdates0100 web service (which can't be had): the three methods that
// AutoUpdater.WebData.Data calls, done from the files beside this page:
// xDB/<module>.xml (the module's list, a DataSet "TP" with its schema), xDB/Files/<name>, xDB/Updates.log.

using System;
using System.Data;
using System.IO;
using System.Web.Services;

[WebService(Namespace = "http://tempuri.org/")]
public class AutoUpdates0100 : WebService
{
    [WebMethod]
    public DataSet LoadFileData(string sessionId, string module)
    {
        DataSet ds = new DataSet();
        ds.ReadXml(Path.Combine(Server.MapPath("xDB"), module + ".xml"), XmlReadMode.ReadSchema);
        return ds;
    }

    [WebMethod]
    public DateTime CheckForNewFile(string sessionId, string fileName)
    {
        string file = Path.Combine(Server.MapPath("xDB/Files"), fileName);
        return File.Exists(file) ? File.GetLastWriteTime(file) : DateTime.MinValue;
    }

    [WebMethod]
    public void LogUpdate(string sessionId, string[] data)
    {
        string line = string.Join("\t", data).Replace("\r", " ").Replace("\n", " ");
        File.AppendAllText(Path.Combine(Server.MapPath("xDB"), "Updates.log"), line + Environment.NewLine);
    }
}
