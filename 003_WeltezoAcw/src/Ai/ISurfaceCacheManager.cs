using System.Collections.Generic;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Ai
{
	/// <summary>
	/// Cache of all known surfaces as well as all known surfaces.<para/>
	/// The Surface indexes represent a surface hierarchy and is used for all communication with the Titan Media Server. <para/>
	/// The Surface Titan Ids are globally unique, and the Cache is used to quickly locate surfaces by their Titan Id and translate them into indexes.
	/// </summary>
	public interface ISurfaceCacheManager
	{
		/// <summary>
		/// Generates the surface index cache.
		/// </summary>
		void GenerateSurfaceIndexCache();

		/// <summary>
		/// Builds the cache of AI surface information, which is separate from the index cache.
		/// </summary>
		void GenerateAiSurfaceCache();

		/// <summary>
		/// Empties the AI surface caches so they can be rebuilt afterwards.
		/// </summary>
		void ClearAiSurfaceCaches();

		/// <summary>
		/// Attempts to get the surface index, given a surface titan id.
		/// </summary>
		/// <param name="surfaceTitanId">The surface titan identifier.</param>
		/// <param name="surfaceIndex">Index of the surface.</param>
		/// <returns>True if the surface could be found, false if the surface titan id is invalid</returns>
		bool TryGetSurfaceIndex(int surfaceTitanId, out int surfaceIndex);

		/// <summary>
		/// Determines if the surface with the provided titan id exists
		/// </summary>
		/// <param name="surfaceTitanId">The surface titan identifier.</param>
		/// <returns>True if exists, false otherwise</returns>
		bool DoesSurfaceExist(int surfaceTitanId);

		/// <summary>
		/// Gets all information regarding the surfaces ai surfaces.
		/// </summary>
		/// <returns>All information regarding the surfaces ai information.</returns>
		IEnumerable<AiSurfaceInformation> GetAllAiSurfaceInformation();

		/// <summary>
		/// Number of AI surfaces currently in the cache.
		/// </summary>
		int GetAiSurfaceCount();
	}
}
