/*
 * Builds a sight mask texture over a rectangular map area in the XZ plane and publishes it as the
 * global shader texture _SightTex; it also sets the fog color for the time of day. CalcSightMask
 * first creates a fresh Alpha8 texture and the global FieldSize vector. CreateMesh then samples
 * field nodes from TGFieldNodeManager at every texel center and writes an alpha value per texel.
 * ResetMask swaps the mask for Unity's white texture, and SetFogColor separately sets the main
 * camera background and the global FogColor. The component registers itself as Instance in Awake,
 * so the last instance to wake is the one returned.
 */
using UnityEngine;
using System.Collections.Generic;

public class TGSightOfField : MonoBehaviour
{
	/// <summary>
	/// A weak reference does not keep the component from being garbage collected; Instance returns
	/// null until Awake has run.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference( null );
	public static TGSightOfField Instance
	{
		get { return (TGSightOfField)s_Instance.Target; }
	}

	/// <summary>
	/// Width and depth of the masked area in world units. The area is centered on MapOffset, whose
	/// y component is applied to world z.
	/// </summary>
	public Vector2 MapSize;
	public Vector2 MapOffset = new Vector2( 0.0f, 0.0f );
	/// <summary>
	/// GridSize is the number of cells per side of the reachability grid, and TextureSize the
	/// number of texels per side of the mask. Both must be positive or the divisions below fail.
	/// </summary>
	public int GridSize = 32;
	public int TextureSize = 16;

	public Texture2D SightWeightMap;
	/// <summary>
	/// Each value is a single bit from 1 to 128, so any set of them fits in the byte passed to
	/// SetEdgeUV; the first four are combined there as sides.
	/// </summary>
	public enum NearGridMask
	{
		R = 1 << 0,
		T = 1 << 1,
		B = 1 << 2,
		L = 1 << 3,
		RT = 1 << 4,
		RB = 1 << 5,
		LT = 1 << 6,
		LB = 1 << 7
	}

	/// <summary>
	/// Precondition: SightWeightMap must already exist, so CreateSightTexMap runs first, and
	/// TGFieldNodeManager.Instance and TGField.Instance must be set. The work done is GridSize²
	/// plus TextureSize², each multiplied by the node count.
	/// </summary>
	void CreateMesh()
	{
		// World size of one grid cell; for example, MapSize (64, 64) with GridSize 32 gives 2
		// units per cell.
		Vector2 gridsize = MapSize / GridSize;
		Color[] colors = SightWeightMap.GetPixels();
		for( int i = 0; i < colors.Length; ++i )
		{
			// Every texel starts white with full alpha. Only the alpha channel is changed below,
			// and the Alpha8 format stores only alpha.
			colors[i] = Color.white;
		}

		List<TGFieldNode> nodelist = TGFieldNodeManager.Instance.FieldNodeList;
		// One flag per grid cell, indexed as x + y * GridSize.
		bool[] column = new bool[GridSize * GridSize];
		for( int x = 0; x < GridSize; ++x )
		{
			for( int y = 0; y < GridSize; ++y )
			{
				// Center of cell (x, y). With MapSize 64, a cell size of 2 and zero offset, x = 0
				// gives 0 - 32 + 1 = -31, and x = 31 gives 31.
				Vector3 nodepos = new Vector3( x * gridsize.x + (MapSize * -0.5f).x + gridsize.x * 0.5f + MapOffset.x, 
				                              0.0f, y * gridsize.y + ( MapSize * -0.5f ).y + gridsize.y * 0.5f + MapOffset.y );

				bool reach = false;
				for( int i = 0; i < nodelist.Count; ++i )
				{
					TGFieldNode node = nodelist[i];
					Vector3 pos = node.transform.position;
					// Heights are dropped so that distance is measured in the XZ plane only.
					pos.y = 0.0f;
					if( ( pos - nodepos ).magnitude <= node.NodeSight )
					{
						// A cell counts as reached when it lies within NodeSight of a node that is
						// reachable or that the main character stands on; the first such node ends
						// the search.
						if( ( node.IsReachable == true ) || ( node.nodeIndex == TGField.Instance.MainCharacter.Location ) )
						{
							reach = true;
							break;
						}
					}
				}

				column[x + y * GridSize] = reach;
			}
		}

		// From here on, gridsize holds the world size of one texel instead of one cell.
		gridsize = MapSize / TextureSize;
		for( int x = 0; x < TextureSize; ++x )
		{
			for( int y = 0; y < TextureSize; ++y )
			{
				// Integer scaling maps each texel to a grid cell; for example, GridSize 32 with
				// TextureSize 16 maps texel 5 to cell 10. When TextureSize is larger than
				// GridSize, several texels share one cell.
				int gridx = x * GridSize / TextureSize;
				int gridy = y * GridSize / TextureSize;

				if( column[gridx + gridy * GridSize] == true )
				{
					colors[x + y * TextureSize].a = 0.0f;
				}
				Vector3 nodepos = new Vector3( x * gridsize.x + (MapSize * -0.5f).x + gridsize.x * 0.5f + MapOffset.x, 
				                              0.0f, y * gridsize.y + ( MapSize * -0.5f ).y + gridsize.y * 0.5f + MapOffset.y );

				TGFieldNode node = null;
				// Holds the smallest distance found so far; the strict comparison keeps the
				// earlier node when two distances tie.
				float maxSight = float.MaxValue;
				for( int i = 0; i < nodelist.Count; ++i )
				{
					TGFieldNode curnode = nodelist[i];
					Vector3 pos = curnode.transform.position;
					pos.y = 0.0f;

					float distance = ( pos - nodepos ).magnitude;
					// Only town and dungeon nodes compete here, and NodeSight is not consulted, so
					// the nearest such node decides a texel however far away it is.
					if( ( curnode.nodeType == TGFieldNode.NodeType.TownNode ) || ( curnode.nodeType == TGFieldNode.NodeType.DungeonNode ) )
					{
						// Distance..
						if( distance < maxSight )
						{
							maxSight = distance;
							node = curnode;
						}
					}
				}
				
				// Texel alpha is 1 when the nearest town or dungeon node is reachable, and 0
				// otherwise, including when the list holds no such node.
				if( ( node != null ) && ( node.IsReachable == true ) )
				{
					colors[x + y * TextureSize].a = 1.0f;
				}
				else
				{
					colors[x + y * TextureSize].a = 0.0f;
				}
			}
		}

		// Apply uploads the edited pixels to the GPU; without it, the texture would keep its
		// previous contents.
		SightWeightMap.SetPixels( colors );
		SightWeightMap.Apply();
		
		Shader.SetGlobalTexture( "_SightTex", SightWeightMap );
	}
	
	/// <summary>
	/// Picks a tile layout from the flag byte edgeInfo and builds four colors whose red and green
	/// channels are UV corners inside a 4 by 4 atlas of 0.25-wide cells. Branches are tested in
	/// order, so earlier patterns win; 255, or L and R without B or T, takes the first.
	/// Random.Range with integer bounds excludes the upper bound, so offset is 0 to 1 here and 0 to
	/// 3 in most branches. Corners lie 0.002 inside the cell edges; for example, offset 1 in the
	/// first branch gives u from 0.752 to 0.998.
	/// </summary>
	void SetEdgeUV( List<Color> colors, byte edgeInfo )
	{
		List<Color> startColors = new List<Color>();
		// Mask of the four flags R, T, B and L; (edgeInfo & sides) == 0 means none of them is set.
		int sides = (int)NearGridMask.R | (int)NearGridMask.T | (int)NearGridMask.B | (int)NearGridMask.L;

		if( ( edgeInfo == 255 ) || ( ( ( edgeInfo & (int)NearGridMask.L ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.B ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.T ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.R ) == 0 ) ) || 
		    ( ( ( edgeInfo & (int)NearGridMask.L ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.B ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.T ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.R ) > 0 ) ) ||
		    ( ( ( edgeInfo & (int)NearGridMask.L ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.B ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.T ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.R ) == 0 ) ) ||
		    ( ( ( edgeInfo & (int)NearGridMask.L ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.B ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.T ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.R ) > 0 ) ) ||  
		    ( ( ( edgeInfo & (int)NearGridMask.L ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.B ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.T ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.R ) > 0 ) ) || 
		    ( ( ( edgeInfo & (int)NearGridMask.L ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.B ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.T ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.R ) > 0 ) ) )
		{
			int offset = Random.Range( 0, 2 );
			startColors.Add( new Color( 0.502f + offset * 0.25f, 0.002f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.748f + offset * 0.25f, 0.002f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.502f + offset * 0.25f, 0.248f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.748f + offset * 0.25f, 0.248f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & sides ) == 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.LB ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.LT ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.RB ) == 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.498f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.498f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.252f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.252f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & sides ) == 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.LT ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.LB ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.RT ) == 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.252f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.252f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.498f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.498f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & sides ) == 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.RB ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.RT ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.LB ) == 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			// Same cell as the LB-only branch, with the u values swapped in each pair, which
			// mirrors the tile horizontally.
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.498f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.498f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.252f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.252f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & sides ) == 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.RT ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.RB ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.LT ) == 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.252f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.252f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.498f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.498f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & sides ) == 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.LB ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.LT ) > 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & sides ) == 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.RB ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.RT ) > 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & sides ) == 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.RT ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.LT ) > 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & sides ) == 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.RB ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.LB ) > 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & (int)NearGridMask.L ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.B ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.T ) == 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.R ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.RB ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.RT ) == 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & (int)NearGridMask.L ) > 0 || ( edgeInfo & (int)NearGridMask.LT ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.B ) > 0 || ( edgeInfo & (int)NearGridMask.RB ) > 0 || ( edgeInfo & (int)NearGridMask.LB ) > 0 ) &&
		        ( ( edgeInfo & (int)NearGridMask.T ) == 0 && ( edgeInfo & (int)NearGridMask.R ) == 0 && ( edgeInfo & (int)NearGridMask.RT ) == 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.998f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.998f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.752f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.752f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & (int)NearGridMask.L ) > 0 || ( edgeInfo & (int)NearGridMask.LB ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.T ) > 0 || ( edgeInfo & (int)NearGridMask.RB ) > 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.R ) == 0 && ( edgeInfo & (int)NearGridMask.B ) == 0 && ( edgeInfo & (int)NearGridMask.RB ) == 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.752f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.752f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.998f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.998f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & (int)NearGridMask.L ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.B ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.T ) == 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.R ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.LT ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.RT ) == 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & (int)NearGridMask.L ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.B ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.T ) > 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.R ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.LB ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.RB ) == 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & (int)NearGridMask.B ) > 0 || ( edgeInfo & (int)NearGridMask.LB ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.R ) > 0 || ( edgeInfo & (int)NearGridMask.RT ) > 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.T ) == 0 && ( edgeInfo & (int)NearGridMask.L ) == 0 && ( edgeInfo & (int)NearGridMask.LT ) == 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.998f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.998f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.752f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.752f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & (int)NearGridMask.L ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.B ) == 0 ) && ( ( edgeInfo & (int)NearGridMask.T ) == 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.R ) > 0 || ( edgeInfo & (int)NearGridMask.RT ) > 0 || ( edgeInfo & (int)NearGridMask.RB ) > 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.502f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.748f, 0.0f, 1.0f ) );
		}
		else if( ( ( edgeInfo & (int)NearGridMask.T ) > 0 || ( edgeInfo & (int)NearGridMask.RT ) > 0 ) && ( ( edgeInfo & (int)NearGridMask.R ) > 0 || ( edgeInfo & (int)NearGridMask.RB ) > 0 ) && 
		        ( ( edgeInfo & (int)NearGridMask.L ) == 0 && ( edgeInfo & (int)NearGridMask.B ) == 0 ) )
		{
			int offset = Random.Range( 0, 4 );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.752f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.752f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.248f + offset * 0.25f, 0.998f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.002f + offset * 0.25f, 0.998f, 0.0f, 1.0f ) );
		}
		else
		{
			int offset = Random.Range( 0, 2 );
			startColors.Add( new Color( 0.502f + offset * 0.25f, 0.002f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.748f + offset * 0.25f, 0.002f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.502f + offset * 0.25f, 0.248f, 0.0f, 1.0f ) );
			startColors.Add( new Color( 0.748f + offset * 0.25f, 0.248f, 0.0f, 1.0f ) );
		}
	}
	
	void CreateSightTexMap()
	{
		// Alpha8 format without mipmaps; Clamp stops sampling outside 0..1 from wrapping around to
		// the opposite edge.
		SightWeightMap = new Texture2D( TextureSize, TextureSize, TextureFormat.Alpha8, false );
		SightWeightMap.wrapMode = TextureWrapMode.Clamp;


		// Packs half the map size plus the offset into xy, with the offset's y subtracted in the
		// second component, and the reciprocal map size into zw. For example, MapSize (64, 64)
		// with zero offset gives (32, 32, 0.015625, 0.015625).
		Shader.SetGlobalVector( "FieldSize", new Vector4( MapSize.x * 0.5f + MapOffset.x, MapSize.y * 0.5f - MapOffset.y, 1.0f / MapSize.x, 1.0f / MapSize.y ) );
	}

	public void ResetMask()
	{
		// Unity's built-in white texture, whose alpha is 1 everywhere.
		Shader.SetGlobalTexture( "_SightTex", Texture2D.whiteTexture );
	}

	/// <summary>
	/// The order matters: CreateMesh reads pixels from the texture that CreateSightTexMap creates.
	/// </summary>
	public void CalcSightMask()
	{
		CreateSightTexMap();
		CreateMesh();
	}
	void Awake()
	{
		s_Instance.Target = this;
	}

	public bool UseTOD = true;
	public Color DayFogColor = Color.black;
	public Color EveningFogColor = Color.black;
	public Color NightFogColor = Color.black;
	/// <summary>
	/// Sets the main camera background and the global FogColor to the color for the time of day;
	/// with UseTOD false, the day color is used for any value. Nothing happens when there is no
	/// main camera or, with UseTOD on, when the value is none of DAY, EVENING and NIGHT.
	/// </summary>
	public void SetFogColor( TGEnvSystem.TimeOfDay newTOD )
	{
		if( UseTOD == true )
		{
			if( Camera.main == null )
				return;

			if( newTOD == TGEnvSystem.TimeOfDay.DAY )
			{
				Camera.main.backgroundColor = DayFogColor;
				Shader.SetGlobalColor( "FogColor", DayFogColor );
			}
			else if( newTOD == TGEnvSystem.TimeOfDay.EVENING )
			{
				Camera.main.backgroundColor = EveningFogColor;
				Shader.SetGlobalColor( "FogColor", EveningFogColor );
			}
			else if( newTOD == TGEnvSystem.TimeOfDay.NIGHT )
			{
				Camera.main.backgroundColor = NightFogColor;
				Shader.SetGlobalColor( "FogColor", NightFogColor );
			}
		}
		else
		{
			if( Camera.main == null )
				return;

			Camera.main.backgroundColor = DayFogColor;
			Shader.SetGlobalColor( "FogColor", DayFogColor );
		}
	}
}
