/*
 * Applies a pulsing colour overlay to characters by swapping each renderer's shader for a variant
 * whose name ends in "Overlay" and then animating the overlay colour's alpha every frame.
 * AddOverlayEffect builds one record per GameObject instance ID. The record holds the renderers
 * that have such a variant, their original materials and which of them are Spine renderers.
 * ApplyOverlay swaps the shaders and Update drives the pulse. RemoveOverlayEffect and RemoveAll
 * restore materials through RevertMaterial and drop the records. The shared state is the
 * SelCharEffects dictionary, and the instance is reached through a weak static reference set in
 * Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGOverlayEffectManager : MonoBehaviour {

    /// <summary>
    /// Per-character record kept while an overlay is active. AddOverlayEffect fills Renderers,
    /// IsSpine and OriMaterials in the same order, and OriMaterials gets entries for non-Spine
    /// renderers only; RevertMaterial relies on that order.
    /// </summary>
    public class SelCharInfo
    {
        public GameObject gameObject;
        public TGCharacterBase RelCharacter;
        public Renderer[] Renderers;
        /// <summary>
        /// Overlay strength in the range 0..1, copied into color.a. incWeight says whether it is
        /// currently rising or falling.
        /// </summary>
        public float ProcessedTime;
        public Color color = Color.white;
        public List<Material> OriMaterials = new List<Material>();
        public bool incWeight = true;
        public bool[] IsSpine;
        /// <summary>
        /// Drops scene references so a removed record holds nothing. It must run after
        /// RevertMaterial, because it nulls the Renderers array that RevertMaterial walks.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < OriMaterials.Count; i++)
                OriMaterials[i] = null;
            for (int i = 0; i < Renderers.Length; i++)
                Renderers[i] = null;
            Renderers = null;
            RelCharacter = null;
            gameObject = null;
        }
    }
    /// <summary>
    /// Keyed by GameObject.GetInstanceID(), so each object has at most one record.
    /// </summary>
    public Dictionary<int, SelCharInfo> SelCharEffects = new Dictionary<int, SelCharInfo>();

    /// <summary>
    /// A WeakReference, so Instance returns whatever Awake last stored, or null if nothing was
    /// stored or the target has been collected.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);

    void Awake()
    {
        s_Instance.Target = this;
    }

    public static TGOverlayEffectManager Instance
    {
        get { return (TGOverlayEffectManager)s_Instance.Target; }
    }

    /// <summary>
    /// Objects without a TGCharacterBase are ignored. A second call for an object that is already
    /// tracked changes only its colour and keeps its pulse state and saved materials.
    /// </summary>
    public void AddOverlayEffect(GameObject InGameObject, Color color)
    {
		TGCharacterBase RelCharacter = InGameObject.GetComponent<TGCharacterBase>();
		if (RelCharacter == null)
			return;

		if (SelCharEffects.ContainsKey(InGameObject.GetInstanceID()))
        {
            SelCharEffects[InGameObject.GetInstanceID()].color = color;
            return;
        }

        SelCharInfo tempInfo = new SelCharInfo();

		tempInfo.gameObject = InGameObject;
        tempInfo.RelCharacter = RelCharacter;
        // Includes inactive children. The list is then cut down to renderers whose current shader
        // has an "Overlay" variant that TGLoader.FindShader can find.
        tempInfo.Renderers = InGameObject.GetComponentsInChildren<Renderer>(true);

		List<Renderer> rndList=new List<Renderer>();

        for (int i = 0; i < tempInfo.Renderers.Length; i++)
        {
            Renderer rnd = tempInfo.Renderers[i];

            Shader temp = TGLoader.FindShader(rnd.material.shader.name + "Overlay");

			if (temp!=null)
			{
				rndList.Add(rnd);
			}

        }

		tempInfo.Renderers = new Renderer[rndList.Count];

		rndList.CopyTo (tempInfo.Renderers);

        tempInfo.color = color;
        tempInfo.ProcessedTime = 0.0f;
        // ProcessedTime starts at 0, so the overlay fades in from fully transparent.
        tempInfo.IsSpine = new bool[tempInfo.Renderers.Length];

        for (int i = 0; i < tempInfo.Renderers.Length; i++)
        {
			Renderer rnd = tempInfo.Renderers[i];

			tempInfo.IsSpine[i] = rnd.GetComponent<SkeletonRenderer>()!=null;
			// Spine renderers save no material here, because their shader is restored through
			// SkeletonRenderer.RestoreShader. OriMaterials is therefore shorter than Renderers
			// whenever Spine renderers are present.
			if(!tempInfo.IsSpine[i])
				tempInfo.OriMaterials.Add(rnd.material);
        }


        if (SelCharEffects.ContainsKey(InGameObject.GetInstanceID()))
            SelCharEffects[InGameObject.GetInstanceID()] = tempInfo;
        else
        {
            // ApplyOverlay runs before the record is stored, with alpha taken from ProcessedTime,
            // which is still 0.
            ApplyOverlay(tempInfo);
            SelCharEffects.Add(InGameObject.GetInstanceID(), tempInfo);
        }
    }

    public void RemoveOverlayEffect(GameObject InGameObject)
    {
        SelCharInfo selCharInfo = null;

        if (SelCharEffects.TryGetValue(InGameObject.GetInstanceID(), out selCharInfo) == true)
		{
            // Materials are restored before Clear nulls the arrays they come from.
            RevertMaterial(selCharInfo);
			selCharInfo.Clear ();
            SelCharEffects.Remove(InGameObject.GetInstanceID());
        }
    }

	void RevertMaterial(SelCharInfo selCharInfo)
	{
		// index walks OriMaterials separately from i and advances only for non-Spine renderers.
		// Example: renderers [mesh, spine, mesh] read OriMaterials[0] and OriMaterials[1].
		int index = 0;

		for (int i = 0; i < selCharInfo.Renderers.Length; i++)
        {
            Renderer rnd = selCharInfo.Renderers[i];

			// A destroyed renderer is skipped, but index still advances past its saved material
			// when it was not a Spine renderer.
			if ( rnd==null )
			{
				if (!selCharInfo.IsSpine[i]) index++;
				continue;
			}

			SkeletonRenderer skeletonRendere = rnd.GetComponent<SkeletonRenderer>();

			if(skeletonRendere)
			{
				skeletonRendere.RestoreShader();
			}
			else
				rnd.material = selCharInfo.OriMaterials[index++];
		}
	}

	void ApplyOverlay(SelCharInfo selCharInfo)
    {
        selCharInfo.color.a = selCharInfo.ProcessedTime;

        for (int i = 0; i < selCharInfo.Renderers.Length; i++)
		{
			Renderer rnd = selCharInfo.Renderers [i];

			SkeletonRenderer skeletonRendere=rnd.GetComponent<SkeletonRenderer>();

			if(skeletonRendere)
			{
				// Spine renderers look up the overlay variant of the shader held in OriShader, not
				// the shader of the current material.
				skeletonRendere.ChangeShader(TGLoader.FindShader (skeletonRendere.OriShader.name + "Overlay"));
				skeletonRendere.ChangeMatColor ("OverlayColor", selCharInfo.color);
			}
			else
			{
				Shader temp =TGLoader.FindShader (rnd.material.shader.name + "Overlay");

				if (temp!=null) 
				{
					// The overlay shader goes on a copy of the current material, so the material
					// saved in OriMaterials stays unchanged for RevertMaterial.
					Material material = new Material (rnd.material);

					material.shader = temp;

					rnd.material = material;

					rnd.material.SetColor ("OverlayColor", selCharInfo.color);
				}
			}
        }
    }

    public void RemoveAll()
    {
        // Every record is reverted and cleared first, and the dictionary is emptied only after the
        // loop, because changing it inside the foreach would throw.
        foreach(SelCharInfo selCharInfo in SelCharEffects.Values)
		{
            RevertMaterial(selCharInfo);
			selCharInfo.Clear();
		}
        SelCharEffects.Clear();
    }


    void Update()
    {
        foreach (KeyValuePair<int, SelCharInfo> kvp in SelCharEffects)
        {
            SelCharInfo selCharInfo = kvp.Value;

            if (selCharInfo.incWeight == true)
            {
                // Strength changes by 2 per second, so 0 to 1 takes 0.5 s and a full pulse takes 1
                // s. At 60 fps each frame adds about 0.033. It is clamped at 1 and at 0, where the
                // direction flips.
                selCharInfo.ProcessedTime += Time.deltaTime * 2.0f;
                if (selCharInfo.ProcessedTime > 1.0f)
                {
                    selCharInfo.ProcessedTime = 1.0f;
                    selCharInfo.incWeight = false;
                }
            }
            else
            {
                selCharInfo.ProcessedTime -= Time.deltaTime * 2.0f;
                if (selCharInfo.ProcessedTime < 0.0f)
                {
                    selCharInfo.ProcessedTime = 0.0f;
                    selCharInfo.incWeight = true;
                }
            }

            for (int i = 0; i < selCharInfo.Renderers.Length; i++)
            {
                Renderer rnd = selCharInfo.Renderers[i];
                selCharInfo.color.a = selCharInfo.ProcessedTime;

				// Destroyed renderers are skipped here, just as RevertMaterial skips them.
				if (rnd!=null && rnd.gameObject!=null)
				{
					SkeletonRenderer skeletonRendere=rnd.gameObject.GetComponent<SkeletonRenderer>();

					if(skeletonRendere)
					{
						skeletonRendere.ChangeMatColor ("OverlayColor", selCharInfo.color);
					}
					else if(rnd!=null)
					{
                   		// Non-Spine renderers now carry the copied overlay material from
                   		// ApplyOverlay, so the colour is set on that copy.
                   		rnd.material.SetColor("OverlayColor", selCharInfo.color);
					}
				}
            }
        }
    }


}
