// Stand-in for the Unity engine (not Unity): UnityWebRequest as the scripts call it, sent through HttpClient.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        /// <summary>
        /// HttpClient abandons a request after its default 100 seconds, and every failure, timeouts
        /// included, becomes ConnectionError. Unity's UnityWebRequest sets no timeout by default.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        private readonly string url;
        private readonly string method;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(SendAsync());

        private async Task SendAsync()
        {
            try
            {
                using HttpResponseMessage response = await client.SendAsync(
                    new HttpRequestMessage(new HttpMethod(method), url)
                );
                if (response.IsSuccessStatusCode)
                {
                    result = Result.Success;
                }
                else
                {
                    error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                    result = Result.ProtocolError;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                result = Result.ConnectionError;
            }
        }
    }

    // Yielded from a coroutine, it holds the coroutine until the request is done.
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly Task sending;

        internal UnityWebRequestAsyncOperation(Task sending) => this.sending = sending;

        public override bool isDone => sending.IsCompleted;
    }
}
