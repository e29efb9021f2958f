/*
 * Changes the driver model's look by copying meshes and materials from a costume prefab onto its
 * limb renderers, then attaches prop objects to chosen limbs. Setup builds the limb array lazily,
 * so GetLimb and SetCostume work even before Awake. Every public SetCostume variant, and
 * SetCustomCostume, ends in the private prefab overload. SetCustomCostume takes its data from the
 * current driver's costume but its meshes from the given prefab, and leaves props unchanged.
 */
using UnityEngine;

public class Costume : MonoBehaviour {

    public enum Limb
    {
        Pelvis, Chest, Head, ArmLeftUpper, ArmLeftLower, HandLeft, ArmRightUpper, ArmRightLower, HandRight, LegLeftUpper, LegLeftLower, FootLeft, LegRightUpper, LegRightLower, FootRight
    }

    private CostumeItemInfo _data;
    public CostumeItemInfo data { get { return _data; } }

    public CrashEffect.Effect crashEffect { get { return _data.specialAbility; } }
    public ObjectTrail.Trail objectTrail { get { return _data.objectTrail; } }

    private MeshRenderer[] limbs;
    private GameObject[] currentProps;

    public GameObject GetLimb (Limb limb)
    {
        if (limbs == null)
            Setup();
        return limbs[(int)limb].gameObject;
    }

    void Awake ()
    {
        if (limbs == null)
            Setup();
    }

    void Setup()
    {
        // GetLimb indexes this array by the Limb enum, so the renderers kept here must appear in
        // the same order as that enum.
        limbs = System.Array.FindAll<MeshRenderer>(
            base.gameObject.GetComponentsInChildren<MeshRenderer>(),
            renderer => renderer.transform.parent.name != "Head" && renderer.name != "HeadShadow"
            );
    }

    void SetCostume (GameObject prefab)
    {
        if (limbs == null)
            Setup();
        MeshRenderer[] newLimbs = prefab.GetComponentsInChildren<MeshRenderer>();
        // Renderers are matched by position, so a prefab with a different count cannot be mapped
        // and is discarded.
        if (newLimbs.Length != limbs.Length)
        {
            // wrong prefab, destroy and abort
            Destroy(prefab);
            return;
        }
        for (int i = 0; i < newLimbs.Length; i++)
        {
            limbs[i].GetComponent<MeshFilter>().mesh = newLimbs[i].GetComponent<MeshFilter>().mesh;
            limbs[i].material = newLimbs[i].material;
        }
        Destroy(prefab);
    }

    public void SetCostume(CostumeItemInfo data)
    {
        _data = data;

        // Create new body mesh
        GameObject prefab = GameObject.Instantiate(data.LoadPrefab (), new Vector3(-10000f, -10000f, -10000f), Quaternion.identity);

        // Set mesh
        SetCostume (prefab);

        // Old props are removed before new ones are parented to the limbs named in the costume
        // data.
        if(currentProps != null)
        {
            foreach(GameObject prop in currentProps)
            {
                GameObject.Destroy(prop);
            }
        }

        if (data.props == null || data.props.Length == 0)
            currentProps = null;
        else
        {
            currentProps = new GameObject[data.props.Length];
            for (int i = 0; i < data.props.Length; i++)
            {
                CostumeItemInfo.Prop prop = data.props[i];
                currentProps[i] = GameObject.Instantiate(prop.item, GetLimb(prop.location).transform);
                currentProps[i].transform.localPosition = prop.localPosition;
                currentProps[i].transform.localEulerAngles = prop.localRotation;
            }
        }

    }

    public void SetCostume (int index)
    {
        SetCostume(CostumeInfoSet.instance.GetCostume(index));
    }

    public void SetCostume (string ID)
    {
        SetCostume(CostumeInfoSet.instance.GetCostume(ID));
    }
    
    public void SetCustomCostume(GameObject prefab)
    {
        _data = CostumeInfoSet.instance.GetCostume(GameData.GetDriver());
        SetCostume(prefab);
    }

}
