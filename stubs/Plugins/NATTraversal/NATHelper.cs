// Stand-in for the NAT Traversal plugin's NATTraversal.NATHelper (the facilitator address is kept but never contacted).
using UnityEngine;

namespace NATTraversal
{
	public class NATHelper : MonoBehaviour
	{
		public string facilitatorIP;
	}
}
