/*
 * A WCF web service with four GET routes, each handing straight off to a static SignObjManager
 * method, so any state lives there. The command routes take JSON through the jd query value and
 * return a bool; the result routes take no input and return a string.
 */
using System.ServiceModel.Web;
using System.ServiceModel;

namespace ObsaLia
{
    [ServiceContract]
    public class InkService
    {
        /// <summary>
        /// The {jsondata} placeholder binds the jd query value to the parameter of the same name.
        /// </summary>
        [OperationContract, WebGet(UriTemplate = "/Console_Command?jd={jsondata}")]
        public bool Console_Command(string jsondata)
        {
            return SignObjManager.Console_Command(jsondata);
        }

        [OperationContract, WebGet(UriTemplate = "/Console_GetCommandResult")]
        public string Console_GetCommandResult()
        {
            return SignObjManager.Console_GetCommandResult();
        }

        [OperationContract, WebGet(UriTemplate = "/SignPad_Command?jd={jsondata}")]
        public bool SignPad_Command(string jsondata)
        {
            return SignObjManager.SignPad_Command(jsondata);
        }

        [OperationContract, WebGet(UriTemplate = "/SignPad_GetCommandResult")]
        public string SignPad_GetCommandResult()
        {
            return SignObjManager.SignPad_GetCommandResult();
        }
    }
}
