/*
 * Declares a single Excecute method that runs one API request action.
 */
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

public interface IAPIRequestAction
{
    public void Excecute();
}
