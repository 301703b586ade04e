/*
 * Declares an empty MonoBehaviour with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BravoNo.UI
{
    public class PageableModalContent : MonoBehaviour { }
}
