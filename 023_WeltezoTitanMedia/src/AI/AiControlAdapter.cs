using System.Collections.Generic;

namespace Weltezo.TitanMedia.AI
{
    /// <summary>
    /// Provides a mapping between Controls defined within a fixture/personality in Titan
    /// and control paths as defined in the vector space.
    /// </summary>
    public static class AiControlAdapter
    {
        /// <summary>
        /// Keys are control ids; a control with no entry here has no vector space path.
        /// </summary>
        static Dictionary<int, string> controlIdToSVPath;
        static AiControlAdapter()
        {
            controlIdToSVPath = new Dictionary<int, string>();
            controlIdToSVPath[16] = @"ArtNet Inputs/Output Display 22";
            controlIdToSVPath[32] = @"ArtNet Inputs/Output Display 16";
            controlIdToSVPath[48] = @"ArtNet Inputs/Output Display 18";
            controlIdToSVPath[240] = @"ArtNet Inputs/Output Display 23";
            controlIdToSVPath[256] = @"ArtNet Inputs/Output Display 24";
            controlIdToSVPath[272] = @"ArtNet Inputs/Output Display 25";
        }

        /// <summary>
        /// Attempt to find a vector space path for a given control
        /// </summary>
        /// <param name="controlId"></param>
        /// <param name="svPath"></param>
        /// <returns></returns>
        public static bool TryLookupSVPath(int controlId, out string svPath)
        {
            // Returns false and sets svPath to null for an unknown id, so callers must check the
            // result before using the path.
            return controlIdToSVPath.TryGetValue(controlId, out svPath);
        }
    }
}
