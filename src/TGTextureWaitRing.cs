/*
 * Shows a loading ring over a texture while that texture has no image yet. When no ring is
 * assigned, Awake creates one from a prefab, places it beside the texture and raises its child
 * depths above the texture. Once the component is enabled, a coroutine checks the texture every
 * frame and shows the ring only while the texture is active and its mainTexture is null.
 */
using System.Collections;
using UnityEngine;

public class TGTextureWaitRing : MonoBehaviour
{
    public GameObject WaitRing = null;
    public UITexture Texture = null;
    public object GObject = null;

    public Vector3 WaitRingPos = Vector3.zero;
    public Vector3 WaitRingSize = Vector3.one;

    private UILabel Label = null;

    private void Awake()
    {
        if (WaitRing == null)
        {
            // The ring is loaded as a prefab; WaitRingPos and WaitRingSize are local values
            // applied after it is parented to the texture's parent.
            WaitRing = Instantiate(TGLoader.Load("UI/UIWiz_TexWaitRing", "prf")) as GameObject;

            if (Texture)
                WaitRing.transform.parent = Texture.transform.parent;
            WaitRing.transform.localPosition = WaitRingPos;
            WaitRing.transform.localScale = WaitRingSize;

            Label = TGUtil.GetChild(WaitRing.transform, "lblText").GetComponent<UILabel>();
            Label.text = "Now Loading";
            // The label text is set, but the label stays hidden.
            Label.gameObject.SetActive(false);

            if (Texture)
            {   // 기준이 되는 depth가 있으면. 차일드들에 depth를 각각 깊게 조정한다.
                for (int i = 0; i < WaitRing.transform.childCount; ++i)
                {
                    // Adds the texture's depth to each child's depth: a child at depth 2 over a
                    // texture at depth 10 ends at 12, drawn above the image.
                    WaitRing.transform.GetChild(i).GetComponent<UIWidget>().depth += Texture.depth;
                }
            }
        }
    }

    private void OnEnable()
    {
        StartCoroutine("UpdateRoutine");
    }

    private void Disable()
    {
        StopCoroutine("UpdateRoutine");
    }

    private IEnumerator UpdateRoutine()
    {
        while (true)
        {
            if (WaitRing != null)
            {
                // The ring shows only while the texture object is active and has no image, and it
                // hides once the texture arrives.
                if (Texture != null)
                    WaitRing.SetActive(Texture.mainTexture == null && Texture.gameObject.activeSelf);
                else if (GObject != null)
                    WaitRing.SetActive(GObject == null);
            }

            // Yields once, so the check runs every frame.
            yield return null;
        }
    }
}
