/*
 * Simulates a moving ocean surface on the CPU with an FFT spectral method and writes the result
 * into one mesh that a grid of child tiles shares. Awake calls ResetOcean, which fills the
 * dispersion table, lets InitFFT allocate the FFT buffers and butterfly table, and then builds the
 * mesh and a random starting spectrum. That order matters, because ResetMesh writes into arrays
 * that InitFFT allocates. In play mode, each Update advances the spectrum in time, runs PerformFFT
 * over the height, slope and displacement buffers together, and copies the results into the mesh
 * vertices and normals. The spectrum-side tables use rows of HeightCount+1 entries, while the FFT
 * buffers use rows of HeightCount entries.
 */
using UnityEngine;

//高级感：海浪
[ExecuteInEditMode]
public class TGFishingOcean: MonoBehaviour
{
	public Material OceanMat;
    public float GRAVITY = 9.81f;

	//used to calculate the Grids Width, *10 means 10 times larger than this grid
	public int NumGridsX = 2;
	public int NumGridsZ = 2;

	/// <summary>
	/// Multiplies the Phillips spectrum directly, so the starting wave amplitudes scale with its
	/// square root.
	/// </summary>
	public float m_waveAmp = 0.0002f;

	Vector2 WindDirection;
	/// <summary>
	/// Its magnitude W sets the longest wave length L = W²/g in PhillipsSpectrum, and its direction
	/// is stored in WindDirection, which only ResetOcean refreshes.
	/// </summary>
	public Vector2 WindSpeed = Vector2.one;

	/// <summary>
	/// Grid resolution N of the FFT; it must be a power of two for BitReverse and the butterfly
	/// table to cover every index, and the mesh has N+1 vertices per side.
	/// </summary>
	public int HeightCount = 64;
	/// <summary>
	/// World size of one tile; vertices are spaced Length/HeightCount apart and wave numbers step
	/// by 2π/Length.
	/// </summary>
	public int Length = 64;
	/// <summary>
	/// ResetOcean recomputes this from Length, so a value set in the inspector is overwritten.
	/// </summary>
	public float InvLength = 1f;
	int HeightCountPlus1 = 65;

	Vector3[] Position;
	Vector3[] Normals;
	Vector3[] MeshVert;
	Color[] Clolors;

	/// <summary>
	/// Number of FFT stages, which ResetOcean derives from HeightCount; it is 6 for N=64.
	/// </summary>
	float log_2_N = 1f;
	/// <summary>
	/// Each buffer has two slots, 0 and 1, and PerformFFT alternates between them. Height holds one
	/// complex value per cell, while slope and displacement hold two each, as x,y and z,w.
	/// </summary>
	Vector2[,] HeightBuffer;
	Vector4[,] SlopeBuffer;
	Vector4[,] DisplacementBuffer;

	/// <summary>
	/// Random starting amplitudes for each cell and the conjugated amplitudes drawn for the negated
	/// indices; ResetMesh creates both.
	/// </summary>
	Vector2[] Spectrum;
	Vector2[] Spectrum_conj;
	/// <summary>
	/// Quantised angular frequency for each wave number, in the same layout as Spectrum.
	/// </summary>
	float[] DispersionTable;
	/// <summary>
	/// Holds four floats for each stage and index: the two source indices, then the cosine and sine
	/// of the twiddle factor.
	/// </summary>
	float[] ButterflyLookupTable;

	Mesh OceanMesh;
	GameObject[] OceanGrid;
	public bool IsBeach = true;

	/// <summary>
	/// Simulation clock that drives both the waves and the scroll of the normal texture.
	/// </summary>
	float processedTime;
	public Vector2 NormalMoveSpeed = Vector2.zero;
	Vector4 WaveTexMat = Vector4.zero;
	int WaveTex_ST_ID = -1;

	public void Awake()
	{
		//initialize the system.
		ResetOcean();
		// Reads the whole _WaveTex_ST vector once; Update later replaces only its z,w offset, so
		// the tiling in x,y keeps the material's value.
		WaveTex_ST_ID = Shader.PropertyToID("_WaveTex_ST");
		if (OceanMat)
		{
			WaveTexMat = OceanMat.GetVector(WaveTex_ST_ID);
		}
	}

	/// <summary>
	/// Detaches the shared mesh and material from each tile, destroys the mesh and drops the
	/// material reference.
	/// </summary>
	private void ClearMesh()
	{
		for (int i = 0; i < NumGridsX; i++)
		{
			for(int j = 0; j < NumGridsZ; j++)
			{
				int idx = i + j * NumGridsX;
				if(OceanGrid != null && OceanGrid.Length > idx && OceanGrid[idx] != null)
				{
					Renderer r = OceanGrid[idx].GetComponent<Renderer>();
					if (r)
					{
						r.sharedMaterial = null;
						OceanGrid[idx].GetComponent<MeshFilter>().mesh = null;
					}
				}
				
			}
		}
		if (OceanMesh)
			GameObject.DestroyImmediate(OceanMesh);
		OceanMesh = null;
		OceanMat = null;
	}

	void OnDestroy()
	{
		ClearMesh();
	}

	public void ResetOcean()
	{
		// Number of stages as a float; for HeightCount 64 this is log(64)/log(2) = 6.
		log_2_N = Mathf.Log((float)HeightCount) / Mathf.Log(2f);
		InvLength = 1.0f / (float)Length;
		HeightCountPlus1 = HeightCount + 1;
		WindDirection = WindSpeed.normalized;

		// Filled before InitFFT and ResetMesh and indexed like Spectrum; Dispersion relies on the
		// InvLength set just above.
		DispersionTable = new float[HeightCountPlus1 * HeightCountPlus1];
		for (int m_prime = 0; m_prime < HeightCountPlus1; m_prime++)
		{
			for (int n_prime = 0; n_prime < HeightCountPlus1; n_prime++)
			{
				int idx = m_prime * HeightCountPlus1 + n_prime;
				DispersionTable[idx] = Dispersion(n_prime,m_prime);
			}
		}

		InitFFT();

		ResetMesh();
	}

	void ComputeButterflyLookupTable()
	{
		// Size is HeightCount × stages × 4, which for N=64 is 64·6·4 = 1536 floats.
		this.ButterflyLookupTable = new float[HeightCount * (int)log_2_N * 4];
		for (int i = 0; (float)i < log_2_N; i++)
		{
			// groups is the number of butterfly groups at stage i and span their width. With N=64,
			// stage 0 has 32 groups of span 1.
			int groups = (int)Mathf.Pow(2f, log_2_N - 1 - (float)i);
			int span = (int)Mathf.Pow(2f, (float)i);
			for (int j = 0; j < groups; j++)
			{
				for (int k = 0; k < span; k++)
				{
					int index;
					int partner;
					int bitReverse;
					int bitReverse2;
					// Only the first stage reads its inputs in bit-reversed order, which lets the
					// later stages combine entries in natural order.
					if (i == 0)
					{
						index = j * span * 2 + k;
						partner = j * span * 2 + span + k;
						bitReverse = this.BitReverse(index);
						bitReverse2 = this.BitReverse(partner);
					}
					else
					{
						index = j * span * 2 + k;
						partner = j * span * 2 + span + k;
						bitReverse = index;
						bitReverse2 = partner;
					}
					// The twiddle angle is 2π·k·groups/N, so at the last stage, where groups is 1,
					// it steps by 2π/N; 6.28318548 is 2π as a float.
					float twiddleCos = Mathf.Cos(6.28318548f * (float)(k * groups) / (float)this.HeightCount);
					float twiddleSin = Mathf.Sin(6.28318548f * (float)(k * groups) / (float)this.HeightCount);
					int entry = 4 * (index + i * this.HeightCount);
					this.ButterflyLookupTable[entry] = (float)bitReverse;
					this.ButterflyLookupTable[entry + 1] = (float)bitReverse2;
					this.ButterflyLookupTable[entry + 2] = twiddleCos;
					this.ButterflyLookupTable[entry + 3] = twiddleSin;
					// The partner output uses the same two sources with the negated twiddle, which
					// yields the a+wb and a−wb halves of the butterfly.
					int partnerEntry = 4 * (partner + i * this.HeightCount);
					this.ButterflyLookupTable[partnerEntry] = (float)bitReverse;
					this.ButterflyLookupTable[partnerEntry + 1] = (float)bitReverse2;
					this.ButterflyLookupTable[partnerEntry + 2] = -twiddleCos;
					this.ButterflyLookupTable[partnerEntry + 3] = -twiddleSin;
				}
			}
		}
	}

	/// <summary>
	/// Reverses the low log2(HeightCount) bits of i by testing each bit from the top and adding it
	/// with a rising weight; with N=8, i=1 (001) gives 4 (100).
	/// </summary>
	int BitReverse(int i)
	{
		int bit = i;
		int reversed = 0;
		int weight = 1;
		for (int mask = HeightCount / 2; mask != 0; mask /= 2)
		{
			// The comparison is true exactly when the masked bit is clear.
			bit = (((i & mask) <= mask - 1) ? 0 : 1);
			reversed += bit * weight;
			weight *= 2;
		}
		return reversed;
	}

	/// <summary>
	/// Deep-water dispersion ω = sqrt(g·|k|) for the wave vector of cell (n', m'). The indices are
	/// centred, so n' = N/2 gives kx = 0.
	/// </summary>
	float Dispersion(int n_prime, int m_prime)
	{

        float deltaK = 0.0314159f;
        float wx = Mathf.PI * (2 * n_prime - HeightCount) * InvLength;
        float wz = Mathf.PI * (2 * m_prime - HeightCount) * InvLength;
        // Because 31.831015 × deltaK is about 1, this rounds the frequency down to a multiple of
        // deltaK.
        return Mathf.Floor(Mathf.Sqrt(GRAVITY * Mathf.Sqrt(wx * wx + wz * wz)) * 31.831015f) * deltaK;
	}

	/// <summary>
	/// Advances the starting amplitudes to time t as h0·e^{iωt} + conj(h0₋)·e^{−iωt}. ResetMesh
	/// already took the conjugate, and both terms use the same ω from DispersionTable.
	/// </summary>
	Vector2 InitSpectrum(float t, int n_prime, int m_prime)
	{
		int idx = m_prime * HeightCountPlus1 + n_prime;

		Vector2 h_tilde_0 = Spectrum[idx];
		Vector2 h1 = Spectrum_conj[idx];

		float omegat = DispersionTable[idx] * t;
        float cos_ = Mathf.Cos(omegat);
        float sin_ = Mathf.Sin(omegat);
		float c0r = h_tilde_0.x * cos_ - h_tilde_0.y * sin_;
		float c0i = h_tilde_0.x * sin_ + h_tilde_0.y * cos_;

        float c1r = h1.x * cos_ - h1.y * -sin_;
        float c1i = h1.x * -sin_ + h1.y * cos_;

		Vector2 h_tilde = new Vector2(c0r + c1r, c0i + c1i);
		return h_tilde;
	}

	/// <summary>
	/// Marsaglia's polar method draws points until one falls inside the unit circle, then turns it
	/// into two independent standard normal values.
	/// </summary>
	Vector2 GaussianRandomVariable()
	{
        float x1, x2, w;
        do
        {
            x1 = 2f * Random.value - 1f;
			x2 = 2f * Random.value - 1f;
            w = x1 * x1 + x2 * x2;
        }
        while (w >= 1f);
        w = Mathf.Sqrt((-2f * Mathf.Log(w)) / w);
		return new Vector2(x1 * w, x2 * w);
	}

	/// <summary>
	/// Phillips spectrum for the cell's wave vector: amplitude·exp(−1/(kL)²)/k⁴, times the sixth
	/// power of the cosine between wave and wind, times exp(−k²l²), which suppresses waves much
	/// shorter than l = 0.001·L. The k = 0 cell returns 0, which avoids dividing by zero.
	/// </summary>
	float PhillipsSpectrum(int n_prime, int m_prime)
	{
        Vector2 k = new Vector2(Mathf.PI * (2 * n_prime - HeightCount) * InvLength, Mathf.PI * (2 * m_prime - HeightCount) * InvLength);
        float kLen = k.magnitude;
        if (kLen < 0.000001f)
            return 0f;

        float kLen2 = kLen * kLen;
        float kLen4 = kLen2 * kLen2;

        k.Normalize();
        float kDotW = Vector2.Dot(k, WindDirection);
        float kDotW2 = kDotW * kDotW * kDotW * kDotW * kDotW * kDotW;

        float W = WindSpeed.magnitude;
        float L = (W * W) / GRAVITY;
        float L2 = L * L;
        float damping = 0.001f;
        float l2 = L2 * damping * damping;

        return m_waveAmp * Mathf.Exp(-1.0f / (kLen2 * L2)) / kLen4 * kDotW2 * Mathf.Exp(-kLen2 * l2);
	}

	/// <summary>
	/// Returns the random complex amplitude ξ·sqrt(P(k)/2), with ξ drawn from
	/// GaussianRandomVariable, so each ResetMesh draws a new random spectrum.
	/// </summary>
	Vector2 GetSpectrum(int n_prime, int m_prime)
	{
		Vector2 h0 = GaussianRandomVariable();
		return h0 * Mathf.Sqrt(PhillipsSpectrum(n_prime, m_prime) / 2f);
	}

	/// <summary>
	/// Allocates everything that PerformFFT and ResetMesh use, so it must run before ResetMesh
	/// fills Spectrum.
	/// </summary>
	void InitFFT()
	{
		ComputeButterflyLookupTable();

		HeightBuffer = new Vector2[2, HeightCount * HeightCount];
		SlopeBuffer = new Vector4[2, HeightCount * HeightCount];
		DisplacementBuffer = new Vector4[2, HeightCount * HeightCount];
		Spectrum = new Vector2[HeightCountPlus1 * HeightCountPlus1];
		Spectrum_conj = new Vector2[HeightCountPlus1 * HeightCountPlus1];
	}

    /// <summary>
    /// Butterfly step that returns input1 + w·input2 as complex numbers, applied to the pairs (x,y)
    /// and (z,w) at once.
    /// </summary>
    Vector4 FFT(Vector2 w, Vector4 input1, Vector4 input2)
	{
		input1.x += w.x * input2.x - w.y * input2.y;
		input1.y += w.y * input2.x + w.x * input2.y;
		input1.z += w.x * input2.z - w.y * input2.w;
		input1.w += w.y * input2.z + w.x * input2.w;
		return input1;
	}

    Vector2 FFT(Vector2 w, Vector2 input1, Vector2 input2)
	{
		input1.x += w.x * input2.x - w.y * input2.y;
		input1.y += w.y * input2.x + w.x * input2.y;
		return input1;
	}

	/// <summary>
	/// Two-dimensional transform of all three buffers: log2N passes along x, where the butterfly
	/// index is the column j, then log2N passes along z, where it is the row k. Each stage reads
	/// slot (stage+1)%2 and writes slot stage%2, so with startIdx 0 the input must sit in slot 1.
	/// The return value is the slot that holds the result; for N=64 there are 12 stages, the last
	/// is stage 11, and it returns 1.
	/// </summary>
	int PerformFFT(int startIdx, Vector2[,] data, Vector4[,] data2, Vector4[,] data3)
	{
		int N = HeightCount;
		int Ns = 1;
		int i, j;
		int curData = 0;
		int butterflyLUp = 0;
		int butterflyLUp2 = 0;
		Vector2 bufReal;
		int access1, access2;
		int curStage = startIdx;

		{
			for (i = 0; i < log_2_N; i++)
			{
				curData = curStage % 2;
				access1 = (curStage + 1) % 2; // swapData
				for (j = 0; j < N; j++)
				{
					for (int k = 0; k < N; k++)
					{
						butterflyLUp = 4 * (j + i * HeightCount);
						butterflyLUp2 = (int)ButterflyLookupTable[butterflyLUp];
						access2 = (int)ButterflyLookupTable[butterflyLUp + 1];
						bufReal.x = ButterflyLookupTable[butterflyLUp + 2];
						bufReal.y = ButterflyLookupTable[butterflyLUp + 3];
						data[curData, j + k * HeightCount] = FFT(bufReal, data[access1, butterflyLUp2 + k * HeightCount], data[access1, access2 + k * HeightCount]); //FFT
						data2[curData, j + k * HeightCount] = FFT(bufReal, data2[access1, butterflyLUp2 + k * HeightCount], data2[access1, access2 + k * HeightCount]);
						data3[curData, j + k * HeightCount] = FFT(bufReal, data3[access1, butterflyLUp2 + k * HeightCount], data3[access1, access2 + k * HeightCount]);
					}
				}
				//swap the buffers
                curStage ++;
			}

			for (i = 0; i < log_2_N; i++)
			{
				curData = curStage % 2;
				access1 = (curStage + 1) % 2; // swapData
				for (j = 0; j < N; j++)
				{
					for (int k = 0; k < N; k++)
					{
						butterflyLUp = 4 * (k + i * HeightCount);
						butterflyLUp2 = (int)ButterflyLookupTable[butterflyLUp];
						access2 = (int)ButterflyLookupTable[butterflyLUp + 1];
						bufReal.x = ButterflyLookupTable[butterflyLUp + 2];
						bufReal.y = ButterflyLookupTable[butterflyLUp + 3];
						data[curData, j + k * HeightCount] = FFT(bufReal, data[access1, j + butterflyLUp2 * HeightCount], data[access1, j + access2 * HeightCount]);
						data2[curData, j + k * HeightCount] = FFT(bufReal, data2[access1, j + butterflyLUp2 * HeightCount], data2[access1, j + access2 * HeightCount]);
						data3[curData, j + k * HeightCount] = FFT(bufReal, data3[access1, j + butterflyLUp2 * HeightCount], data3[access1, j + access2 * HeightCount]);
					}
				}
                curStage ++;
			}
		}
        return curData;
	}

	/// <summary>
	/// Reverses the low log_2_N bits by shifting them out of i and into res one at a time.
	/// </summary>
	uint reverse(uint i)
	{
		uint res = 0;
		for (int j = 0; j < log_2_N; j++)
		{
			res = (res << 1) + (i & 1);
			i >>= 1;
		}

		return res;
	}

	/// <summary>
	/// Builds the flat (N+1)×(N+1) vertex grid, the random spectrum and two triangles per quad,
	/// then creates or reuses one child tile per grid cell, each showing the same mesh and
	/// material.
	/// </summary>
	public void ResetMesh()
	{
		HeightCountPlus1 = HeightCount + 1;

		OceanMesh = new Mesh();
		Position = new Vector3[HeightCountPlus1 * HeightCountPlus1];
		Normals = new Vector3[HeightCountPlus1 * HeightCountPlus1];
		Clolors = new Color[HeightCountPlus1 * HeightCountPlus1];
		Vector2[] UV = new Vector2[HeightCountPlus1 * HeightCountPlus1];
		int[] Indices = new int[(HeightCountPlus1) * (HeightCountPlus1) * 6];
		int vertexNo;
		int i;
		for (i = 0; i < Clolors.Length; i++)
			Clolors[i] = Color.black;

		for (int m_prime = 0; m_prime < HeightCountPlus1; m_prime++)
		{
			for (int n_prime = 0; n_prime < HeightCountPlus1; n_prime++)
			{
				vertexNo = m_prime * HeightCountPlus1 + n_prime;

                Spectrum[vertexNo] = GetSpectrum(n_prime, m_prime);
                // The negated-index sample gets its own random draw and is conjugated by flipping
                // the sign of its imaginary part.
                Spectrum_conj[vertexNo] = GetSpectrum(-n_prime, -m_prime);
                Spectrum_conj[vertexNo].y *= -1f;

                // Centres the tile on its origin; with N=64 and Length=64, n'=0 gives x=−32 and
                // n'=64 gives x=32.
                Position[vertexNo].x = (n_prime - HeightCount / 2.0f) * Length / HeightCount;
	            Position[vertexNo].y = 0;
                Position[vertexNo].z = (m_prime - HeightCount / 2.0f) * Length / HeightCount;

				Normals[vertexNo] = Vector3.up;

				UV[vertexNo] = new Vector2((float)m_prime / HeightCountPlus1, (float)n_prime / HeightCountPlus1);
			}
		}

		int count = 0;
		for (i = 0; i < HeightCount; i++)
		{
			for (int j = 0; j < HeightCount; j++)
			{
				// Quad (i, j) starts at vertex i + j·(N+1), and its two triangles share one
				// diagonal.
				vertexNo = i + j * HeightCountPlus1;//vertex number
				Indices[count++] = vertexNo;
				Indices[count++] = vertexNo + HeightCountPlus1;
				Indices[count++] = vertexNo + 1;
				Indices[count++] = vertexNo + HeightCountPlus1;
				Indices[count++] = vertexNo + HeightCountPlus1 + 1;
				Indices[count++] = vertexNo + 1;
			}
		}

		OceanMesh.vertices = Position;
		OceanMesh.uv = UV;
		OceanMesh.triangles = Indices;
		OceanMesh.normals = Normals;
		OceanMesh.colors = Clolors;

		// Working copy that Update rewrites each frame, while Position keeps the rest positions
		// that the displacement is added to.
		MeshVert = OceanMesh.vertices;

        OceanGrid = new GameObject[NumGridsX * NumGridsZ];
        for (i = 0; i < NumGridsX; i++)
        {
            for (int j = 0; j < NumGridsZ; j++)
            {
                int idx = i + j * NumGridsX;
                string gridName = "Ocean grid " + idx;
                // Reuses an existing child with the same name rather than creating a second tile
                // under it.
                if (transform.FindChild(gridName) != null)
                {
                    OceanGrid[idx] = transform.FindChild(gridName).gameObject;
                }
                else
                {
                    OceanGrid[idx] = new GameObject(gridName);
                }
                OceanGrid[idx].layer = gameObject.layer;
                OceanGrid[idx].AddComponent<MeshFilter>();
                OceanGrid[idx].AddComponent<MeshRenderer>();

                OceanGrid[idx].GetComponent<Renderer>().sharedMaterial = OceanMat;
                OceanGrid[idx].GetComponent<MeshFilter>().mesh = OceanMesh;
                OceanGrid[idx].transform.parent = transform;
                OceanGrid[idx].transform.localPosition = Vector3.zero;
                // Offsets the tiles so the grid is centred; with NumGridsX=2 and Length=64, i=0
                // gives −32 and i=1 gives 32. Because the tiles share one mesh, the ocean repeats
                // every Length units.
                OceanGrid[idx].transform.Translate(new Vector3((float)(i * Length - NumGridsX * Length / 2 + Length / 2), 0, (float)(j * Length - NumGridsZ * Length / 2 + Length / 2)));
                OceanGrid[idx].transform.localScale = Vector3.one;
            }
        }
	}
	void Update()
	{
		// Waves are simulated only in play mode, so in the editor the mesh stays as ResetMesh
		// built it.
		if (!Application.isPlaying)
		{
			return;
		}

        // Scrolls the normal texture's offset with processedTime.
        WaveTexMat.z = NormalMoveSpeed.x * processedTime;
        WaveTexMat.w = NormalMoveSpeed.y * processedTime;
        OceanMat.SetVector(WaveTex_ST_ID, WaveTexMat);

        //update wave.
        {
        	float kx,kz;
        	// Scale for the horizontal displacement; at −1 it keeps the magnitude and reverses the
        	// direction.
        	float len = -1;
			for (int m_prime = 0; m_prime < HeightCount; m_prime++)
	        {
	            kz = Mathf.PI * (2.0f * m_prime - HeightCount) * InvLength;
	            for (int n_prime = 0; n_prime < HeightCount; n_prime++)
	            {
	                kx = Mathf.PI * (2 * n_prime - HeightCount) * InvLength;
            	    float k = Mathf.Sqrt(kx * kx + kz * kz);
                	int idx = m_prime * HeightCount + n_prime;
                	// Fills each cell's frequency data: the height h̃, the slopes i·kx·h̃ and
                	// i·kz·h̃, and the displacement −i·(k/|k|)·h̃. All of it goes into slot 1,
                	// because PerformFFT starting at stage 0 reads from that slot first.
                	Vector2 htilde =InitSpectrum(processedTime, n_prime, m_prime);
                    //assign the data.

                    HeightBuffer[1, idx].x = htilde.x;
                    HeightBuffer[1, idx].y = htilde.y;

                    SlopeBuffer[1, idx].x = -htilde.y * kx;
                    SlopeBuffer[1, idx].y = htilde.x * kx;
                    SlopeBuffer[1, idx].z = -htilde.y * kz;
                    SlopeBuffer[1, idx].w = htilde.x * kz;

                	// The k = 0 cell has no direction, so its displacement is set to zero rather
                	// than divided by zero.
                	if (k < 0.000001f)
                	{
	                    DisplacementBuffer[1, idx].x = 0.0f;
	                    DisplacementBuffer[1, idx].y = 0.0f;
	                    DisplacementBuffer[1, idx].z = 0.0f;
	                    DisplacementBuffer[1, idx].w = 0.0f;
	                }
	                else
	                {
	                    DisplacementBuffer[1, idx].x = -htilde.y * -(kx / k);
	                    DisplacementBuffer[1, idx].y = htilde.x * -(kx / k);
	                    DisplacementBuffer[1, idx].z = -htilde.y * -(kz / k);
	                    DisplacementBuffer[1, idx].w = htilde.x * -(kz / k);
                	}
	            }
	        }

            int curStage = PerformFFT(0, HeightBuffer, SlopeBuffer, DisplacementBuffer);

            int sign;
            float[] signs = new float[] { 1f, -1f };
            Vector3 n;
            for (int j = 0; j < HeightCount; j++)
            {
                for (int k = 0; k < HeightCount; ++k)
                {
                    int idx = j * HeightCount + k;//Id
                    int idx1 = j * HeightCountPlus1 + k;//vertex id
                    // A +1/−1 checkerboard undoes the half-grid shift of the centred wave-number
                    // indices.
                    sign = (int)signs[(k + j) & 1];
		            
	                // With IsBeach, waves fade along z: the factor is 1 at row 0, 0.375 at row 32
	                // of 64, and 0 from row 0.8·N onward.
	                float fadeFactor = 1;
	                if (IsBeach)
		                fadeFactor = Mathf.Max(0, 0.8f - ((float)j/(float)HeightCount) ) * 1.25f;
		                
                    // The first HeightCount rows and columns are written here. The closing column
                    // repeats column 0, and the closing row is filled after this loop.
                    MeshVert[idx1].y = HeightBuffer[curStage, idx].x * sign * fadeFactor;
                    MeshVert[idx1].x = Position[idx1].x + DisplacementBuffer[curStage, idx].x * len * sign * fadeFactor;
                    MeshVert[idx1].z = Position[idx1].z + DisplacementBuffer[curStage, idx].z * len * sign * fadeFactor;
                    // Normal built from the transformed slopes as (−dh/dx, 1, −dh/dz).
                    n = new Vector3(-SlopeBuffer[curStage, idx].x * sign, 1.0f, -SlopeBuffer[curStage, idx].z * sign);
                    Normals[idx1] = n.normalized;
                    if (k == 0)
                    {
                        // Copying the offset rather than the vertex keeps column N at its own rest
                        // x.
                        int idx2 = idx1 + HeightCount;
                        MeshVert[idx2] = Position[idx2] + (MeshVert[idx1] - Position[idx1]);
                        Normals[idx2] = Normals[idx1];
                    }
                }
            }

            // The closing row repeats row 0. For the beach that row fades to 0 and keeps its
            // initial position.
            if (!IsBeach)
            {
                for (int k = 0; k < HeightCountPlus1; k++)
                {
                    int dst = HeightCount * HeightCountPlus1 + k;
                    // Copies each vertex's offset the same way as the closing column, including
                    // the corner written from row 0.
                    MeshVert[dst] = Position[dst] + (MeshVert[k] - Position[k]);
                    Normals[dst] = Normals[k];
                }
            }

            // Assigning the arrays back is what updates the mesh; editing MeshVert alone leaves
            // the mesh unchanged.
            OceanMesh.vertices = MeshVert;
            OceanMesh.normals = Normals;
		}

        // When deltaTime is zero, for example while the game is paused, the clock still advances
        // by 0.01.
        processedTime += (Time.deltaTime!=0)?Time.deltaTime:0.01f;
	}
}
