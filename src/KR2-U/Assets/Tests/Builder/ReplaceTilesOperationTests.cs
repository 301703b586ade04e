/*
 * A Unity test that waits one frame and makes no assertions at all.
 */
using UnityEngine.TestTools;

namespace KR2.Tests.Builder
{
    public class ReplaceTilesOperationTests : BuilderSceneTest
    {	
        [UnityTest]
        public System.Collections.IEnumerator Do_CorrectState()
        {
            yield return null;
        }
    }
}
