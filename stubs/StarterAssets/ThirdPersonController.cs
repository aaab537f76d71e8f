// Stand-in for Starter Assets' ThirdPersonController, written from the scripts' calls: only the GME person check.
using System;
using System.Linq;
using UnityEngine;

namespace StarterAssets
{
    public class ThirdPersonController : MonoBehaviour
    {
        // True for the user IDs listed in the setting GME_PERSON_UINS (comma-separated; none when unset).
        public static bool IsGmePersonUin(string userId)
        {
            string uins = Environment.GetEnvironmentVariable("GME_PERSON_UINS") ?? "";
            return uins.Split(',').Select(uin => uin.Trim()).Any(uin => uin != "" && uin == userId);
        }
    }
}
