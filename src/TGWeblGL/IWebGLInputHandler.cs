/*
 * Exposes its input type as a string and receives input values as strings.
 */
namespace TGWeblGL
{
    public interface IWebGLInputHandler
    {
        string GetInputType { get; }
        void SendInputHandler(string value);
    }
}
