using UnityEngine;

/// <summary>
/// This adds no behaviour of its own to UIFormGroup.
/// </summary>
public class UIPasswordFormGroup : UIFormGroup
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
