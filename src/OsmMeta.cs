/*
 * Unity component that stores an id and a list of metadata strings.
 */
using System.Collections.Generic;
using UnityEngine;

public class OsmMeta : MonoBehaviour
{
    public long Id;
    public List<string> Metadata;
}
