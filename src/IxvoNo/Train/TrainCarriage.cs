/*
 * Keeps the carriage centred between its front and rear joint points and facing the front joint,
 * every frame and in edit mode too.
 */
using UnityEngine;

namespace IxvoNo.Train {
    [ExecuteInEditMode]
    public class TrainCarriage : MonoBehaviour {
        [SerializeField]
        TrainJointPoint forwardJoint;
        [SerializeField]
        TrainJointPoint rearJoint;

        void Update() {
            transform.position = (forwardJoint.transform.position + rearJoint.transform.position) * 0.5f;
            transform.LookAt(forwardJoint.transform.position);
        }
    }
}
