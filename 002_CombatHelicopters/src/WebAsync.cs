using System;
using System.Collections;
using System.Net;

/// <summary>
/// Fetches a web request's response off the main thread; the enumerator from GetResponse runs
/// until the response or its error is in requestState.
/// </summary>
public class WebAsync
{
	public RequestState requestState;
	public bool isResponseCompleted;

	public IEnumerator GetResponse(WebRequest webRequest)
	{
		isResponseCompleted = false;
		requestState = new RequestState();
		requestState.webRequest = webRequest;
		webRequest.BeginGetResponse(ResponseCallback, requestState);
		while (!isResponseCompleted)
		{
			yield return null;
		}
	}

	private void ResponseCallback(IAsyncResult result)
	{
		RequestState state = (RequestState)result.AsyncState;
		try
		{
			state.webResponse = state.webRequest.EndGetResponse(result);
		}
		catch (WebException e)
		{
			state.errorMessage = e.Message;
		}
		isResponseCompleted = true;
	}
}
