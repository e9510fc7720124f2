using TMPro;
using UnityEngine;

public class UIFooter : MonoBehaviour
{
    public TMP_Text Copyright;
    void Start()
    {
        Copyright.text = "Bản quyền thuộc về Hoa Sen Media.";
    }

    // Update is called once per frame
    void Update()
    {

    }
}
