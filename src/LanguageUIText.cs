using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A member-list item: shows the notice kept for it in the current language.
/// </summary>
public class LanguageUIText : MonoBehaviour
{
    // Notices wait here in the order their items were made, until each item's Start takes its own.
    private static readonly Queue<(string userText, int type)> sNotices = new Queue<(string, int)>();

    /// <summary>
    /// type 1: the user entered; type 2: the user exited.
    /// </summary>
    public static void SetEnterRoomText(string userText, int type)
    {
        sNotices.Enqueue((userText, type));
    }

    void Start()
    {
        if (sNotices.Count == 0)
        {
            return;
        }
        (string userText, int type) = sNotices.Dequeue();
        string words = LanguageDataManager.Instancce.GetTotastTip(type == 1 ? "member_entered" : "member_exited");
        GetComponent<Text>().text = $"{userText} {words}";
    }
}
