using UnityEngine;
using UnityEngine.UI;

public static class ImageExtensions
{
    // Thiết lập Sprite cho Image, và tự refresh lại kích thước UI,
    // bảo đảm không quá vùng xác định qua @claim. Phần scale transform của UI
    // cũng sẽ bảo toàn mỗi lần gọi thiết lập sprite.
    // @claim: Vùng kích thước rectTransform.size.x,rectTransform.size.y ràng buộc
    // để đảm bảo giá trị rectTransform.size.x luôn nhỏ thua hoặc bằng.
    // Ex: SetSprite(image, testSprite, new Vector2(512, 512))
    public static void SetSprite(this Image image, Sprite sprite, Vector2 claim) {
        // Bảo toàn scale transform trước khi tính toán thiết lập lại
        Vector3 scale = image.transform.localScale;
        // Đặt mặc định là 1, tránh phục hồi scale transform bị sai
        image.transform.localScale = new Vector3(1f, 1f, 1f);
        // Set Native size để chỉ số rectTransform.size.x và rectTransform.size.y
        // được cập nhật khi đặt sprite (chỉ số trên RectTransform vẫn giữ nguyên)
        image.sprite = sprite;
        image.SetNativeSize();

        // height, width
        float tW = image.rectTransform.sizeDelta.y, lW = image.rectTransform.sizeDelta.x;
        // Tính toán ratio để gán lại size.
        float ratio = tW / claim.y;
        // Scales the native size so the height equals claim.y, keeping the aspect ratio. Example:
        // a 1024x512 sprite with claim 512x512 gives ratio 1 and 1024x512 before the width check.
        int tempH = (int)claim.y;
        int tempW = (int)(lW / ratio);

        // If the width still exceeds claim.x, it refits by width instead. For 1024x512 into
        // 512x512, ratio becomes 2 and the size becomes 512x256.
        if (tempW > claim.x) {
            ratio = lW / claim.x;
            tempW = (int)claim.x;
            tempH = (int)(tW / ratio);
        }

        image.rectTransform.sizeDelta = new Vector2(tempW, tempH);
        // The scale is restored only after sizeDelta is set, so the caller's scale never affects
        // the computed size.
        image.transform.localScale = scale;
    }
}
