// Stand-in for UnityEngine.WWW and WWWForm (Unity engine): a GET through the UnityWebRequest stand-in (real HTTP); a form URL-encoded.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly StringBuilder fields = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (fields.Length > 0) fields.Append('&');
            fields.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value));
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public byte[] data { get { return Encoding.UTF8.GetBytes(fields.ToString()); } }
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;

        public WWW(string url)
        {
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

        public override bool keepWaiting { get { return !request.isDone; } }
        public bool isDone { get { return request.isDone; } }
        public string error { get { return request.isDone ? request.error : null; } }

        // A download that is no image gives Unity's small question-mark texture (here a blank 8x8).
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                if (!isDone || !t.LoadImage(request.downloadHandler.data)) t = new Texture2D(8, 8);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (!isDone) Console.Error.WriteLine("You are trying to load data from a www stream which has not completed the download yet.");
            else tex.LoadImage(request.downloadHandler.data);
        }

        public void Dispose() { request.Dispose(); }
    }
}
