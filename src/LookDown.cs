/*
 * While the roulette rolls, resets world rotation each LateUpdate, even in editor.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LookDown : MonoBehaviour {

    void LateUpdate () {
        if( UIRoulette.rolling){
            transform.rotation = Quaternion.Euler(Vector3.zero);
        }
    }
}
