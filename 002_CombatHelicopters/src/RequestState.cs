/*
 * Groups a web request, its response and an error message, each starting as null.
 */
using System.Net;

public class RequestState
{
	public WebRequest webRequest;
	public WebResponse webResponse;
	public string errorMessage;

	public RequestState() {
		webRequest = null;
		webResponse = null;
		errorMessage = null;
	}
}
