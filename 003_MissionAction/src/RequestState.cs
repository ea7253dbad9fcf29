/*
 * Holds the state of one System.Net web request: the request, its response, and any error text,
 * all null on creation.
 */
using System.Net;
using UnityEngine;

public class RequestState
{
    public WebRequest webRequest;
    public WebResponse webResponse;
    public string errorMessage;

    public RequestState()
    {
        webRequest = null;
        webResponse = null;
        errorMessage = null;
    }
}
