/*
 * Holds at most one input handler and forwards input strings to it. While no handler is set,
 * ExecuteHandler does nothing and GetCurrentType returns an empty string. Awake registers the
 * component as the weakly held Instance, and SetHandler replaces any earlier handler rather than
 * adding to it.
 */
using UnityEngine;

namespace TGWeblGL
{
    public class TGWebGLInputManager : MonoBehaviour
    {
        IWebGLInputHandler InputHandler;

        static System.WeakReference s_Instance = new System.WeakReference(null);

        void Awake()
        {
            s_Instance.Target = this;
        }

        public void SetHandler(IWebGLInputHandler handler)
        {
            InputHandler = handler;
        }

        public void RemoveHandler()
        {
            InputHandler = null;
        }

        public void ExecuteHandler(string inputValue)
        {
            if (null != InputHandler)
                InputHandler.SendInputHandler(inputValue);
        }

        public string GetCurrentType()
        {
            if (InputHandler != null)
                return InputHandler.GetInputType;
            return string.Empty;
        }

        public static TGWebGLInputManager Instance
        {
            get
            {
                return (TGWebGLInputManager)s_Instance.Target;
            }
        }
    }
}
