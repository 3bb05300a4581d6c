namespace TORVATRA.Unity.Net {
    /// <summary>
    /// default(AccessToken) leaves both Token and TokenSecret null.
    /// </summary>
    public struct AccessToken {
        public string Token;
        public string TokenSecret;

        public AccessToken(string token, string tokenSecret) {
            Token = token;
            TokenSecret = tokenSecret;
        }
    }
}
