/*
 * Shows a message in a sliced-sprite bubble sized to the text width, then hides both the text and
 * the bubble once messageLifetime seconds pass without a new message.
 */
using UnityEngine;

public class TestChatBubble : MonoBehaviour
{
    public tk2dTextMesh chatBubbText;
    public tk2dSlicedSprite bubbSprite;
    public float bubblePaddingX = 45f;

    public float messageLifetime = 5f;
    /// <summary>
    /// Starts just above zero, so the bubble hides within the first frames unless SetMessage runs
    /// first.
    /// </summary>
    public float lifetime = 0.01f;

    public void SetMessage(string msg)
    {
        chatBubbText.gameObject.SetActive(true);
        bubbSprite.gameObject.SetActive(true);

        chatBubbText.text = msg;
        // Commit rebuilds the text mesh, so the renderer bounds read below reflect the new text.
        chatBubbText.Commit();

        float textW = chatBubbText.GetComponent<Renderer>().bounds.size.x;
        // Example: text 2 units wide with padding 45 gives a width of 2 × 50 + 45 = 145, and the
        // height is kept.
        bubbSprite.dimensions = new Vector2(textW * 50f + bubblePaddingX, bubbSprite.dimensions.y);

        lifetime = messageLifetime;
    }

    void Update()
    {
        if (lifetime > 0f)
        {
            lifetime -= Time.deltaTime;
            if (lifetime <= 0f)
            {
                lifetime = 0f;
                chatBubbText.gameObject.SetActive(false);
                bubbSprite.gameObject.SetActive(false);
            }
        }
    }
}
