/*
 * Asset listing the backer groups in the order the credits page through them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.drarezo.operator112.credits
{
    [CreateAssetMenu(fileName = "CreditsRowPersonsLibrary", menuName = "ScriptableObjects/CreditsRowPersonsLibrary")]
    public class KickstartersBackersLibrary : ScriptableObject
    {
        public List<KickstarterBackers> creditsRows;
    }
}
