using IxvoNo.RootInterfaces;
using UnityEngine;

namespace IxvoNo.Common
{
    /// <summary>
    /// the scene's entry: runs the scenario on the same object once the scene is loaded
    /// </summary>
    public class ScenarioStarter : MonoBehaviour
    {
        private void Start()
        {
            // Needs an IScenario component on this GameObject; otherwise GetComponent returns null
            // and this call throws.
            GetComponent<IScenario>().Run();
        }
    }
}
