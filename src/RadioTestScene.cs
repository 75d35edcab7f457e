/*
 * Scene component with a public TestPlayRadio method whose body is empty.
 */
using UnityEngine;

public class RadioTestScene : MonoBehaviour
{
    public void TestPlayRadio()
    {
    }
}
