/*
 * Spawns a copy of rangeCirclePrefab, scaled from circleRadius, as a separate root object and
 * keeps it 0.5 above this object. The copy is visible only while showCircle and the settings
 * toggle for ShowAiRage are both on. Start creates it and subscribes to settings changes, and
 * OnDestroy unsubscribes and destroys the copy.
 */
using Unity.Netcode;
using UnityEngine;

public class DrawRangeCircle : NetworkBehaviour
{
    [SerializeField] public GameObject rangeCirclePrefab;
    [SerializeField] public int circleRadius = 5;

    [SerializeField] public bool showCircle = false;

    private GameObject circleGameObj;

    private bool showCircleGameObj = true;

    void Awake()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        CreateCircle();
        SettingViewScript.configChangedCallback += HandleConfigChanged;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        SettingViewScript.configChangedCallback -= HandleConfigChanged;
        if (circleGameObj != null)
        {
            Destroy(circleGameObj);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (showCircleGameObj && showCircle)
        {
            // The position is reapplied every frame. Hiding only deactivates the copy, which stays
            // alive until OnDestroy.
            circleGameObj.transform.position = new Vector3(this.gameObject.transform.position.x,
                this.gameObject.transform.position.y + 0.5f, this.gameObject.transform.position.z);
            circleGameObj.SetActive(true);
        }
        else
        {
            circleGameObj.SetActive(false);
        }
    }

    void CreateCircle()
    {
        if (circleGameObj != null)
        {
            return;
        }

        // A copy of the position 0.5 above the object; the object itself stays where it is.
        Vector3 circlePosition = this.gameObject.transform.position;
        circlePosition = new Vector3(circlePosition.x, this.gameObject.transform.position.y + 0.5f,
            circlePosition.z);
        Debug.Log("Circle position: " + circlePosition.x + " y:" + circlePosition.y + " z: " +
                  circlePosition.z);
        circleGameObj = Instantiate(rangeCirclePrefab, circlePosition, Quaternion.identity);
        circleGameObj.transform.rotation = Quaternion.Euler(90, 0, 0);
        var size = circleGameObj.transform.GetComponent<Renderer>().bounds.size;
        // Renderer bounds are in world space, so this scales the current width up to the diameter
        // and then adds a fixed 0.32. Example: radius 5 and width 1 give 5 / 1 * 2 = 10, plus
        // 0.32, so 10.32. The division is float because size.x is a float.
        float scaleValue = circleRadius / size.x * 2;
        scaleValue = scaleValue + 0.32f;
        Debug.Log("Circle scale: " + scaleValue);
        circleGameObj.transform.localScale = new Vector3(scaleValue, scaleValue, scaleValue);
    }

    void HandleConfigChanged(GMEConfigType configType, bool enable)
    {
        if (configType == GMEConfigType.ShowAiRage)
        {
            showCircleGameObj = enable;
        }
    }
}
