/*
 * Configures one submarine object in Awake either as the walkable cabin or as the exterior hull.
 * In cabin mode, the listed objects and behaviours are switched off, the rigidbody becomes
 * kinematic and the hull collider object is deactivated. Otherwise, the listed objects stay on and
 * the body is dynamic. Also in exterior mode, solid colliders other than those on the hull object
 * are disabled, and renderers on active objects are hidden, so the hull collides but is not drawn.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SubmarineSetuper : MonoBehaviour
{
    [SerializeField] private bool isSubmarineCabin;

    [SerializeField] private Rigidbody rigidbody;
    [SerializeField] private GameObject hullColliderGo;

    [SerializeField] private List<GameObject> objectsToDisableInCabin;
    [SerializeField] private List<MonoBehaviour> monobehsToDisableInCabin;

    public bool IsSubmarineCabin => isSubmarineCabin;

    private void Awake()
    {
        objectsToDisableInCabin.ForEach(x => x.SetActive(!isSubmarineCabin));
        monobehsToDisableInCabin.ForEach(x => x.enabled = !isSubmarineCabin);

        rigidbody.isKinematic = isSubmarineCabin;

        GetComponentsInChildren<Collider>().ToList().ForEach(x =>
        {
            // Trigger colliders are left enabled in both modes.
            if (!isSubmarineCabin && !x.isTrigger && x.gameObject != hullColliderGo) x.enabled = false;
        });
        GetComponentsInChildren<Renderer>().ToList().ForEach(x =>
        {
            // This runs after the listed objects have been activated, so their renderers are
            // hidden too.
            if (x.gameObject.activeInHierarchy && !isSubmarineCabin) x.enabled = false;
        });

        hullColliderGo.SetActive(!isSubmarineCabin);
    }
}
