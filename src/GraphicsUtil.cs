/*
 * Moves pixels between PNG bytes, pooled Texture2D objects and pooled RenderTextures. Each PNG
 * conversion borrows a scratch texture from Pools and returns it before finishing. Also
 * box-filters a texture down by four on each axis.
 */
using UnityEngine;

public static class GraphicsUtil {
	
	/// <summary>
	/// LoadImage decodes the PNG into the scratch texture, and Blit copies it into a render texture
	/// from the depth pool, which the caller keeps.
	/// </summary>
	public static RenderTexture CreateRenderTextureFromPNG(Vector2 size, byte[] bytes) {
		var texture = Pools.GetTexture2D(size);
		
		texture.LoadImage(bytes);
		texture.Apply();
				
		var rt = Pools.GetRenderTexture(size, true);
		Graphics.Blit(texture, rt);		
	
		Pools.PutBackTexture2D(texture);
		
		return rt;
	}
	
	
	public static byte[] CreatePNGFromRenderTexture(Vector2 size, RenderTexture renderTexture) {
		var texture = Pools.GetTexture2D(size);
		
		// ReadPixels reads from the active render texture, which stays set to renderTexture after
		// this method returns.
		RenderTexture.active = renderTexture;

		texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
		texture.Apply();

		var bytes = texture.EncodeToPNG();
		Pools.PutBackTexture2D(texture);
		
		return bytes;
	}
	
	/// <summary>
	/// Each dest pixel is the mean of a 4x4 source block, alpha included. For dest (1,0) over an
	/// 8-wide source, the block starts at index 4 and covers rows 0 to 3. The source must be at
	/// least four times dest in each dimension.
	/// </summary>
	public static void DownsampleTexture4X(Texture2D source, Texture2D dest) {
        var startTime = Util.now();
	    var sourcePixels = source.GetPixels();    
	    var newPixels = new Color[dest.width * dest.height];

	    var sourceWidth = source.width;
	    var newWidth = dest.width;
	    var newHeight = dest.height;
	    
	    var nullColor = new Color(0, 0, 0, 0);
	    var sourcePositionY = 0;
        for (var y = 0; y < newHeight; y++) {
            var sourcePositionX = 0;
            for (var x = 0; x < newWidth; x++) {
                var newPixelPos = y * newWidth + x;
                
                var newColor = nullColor;
                var sourcePixelPos = sourcePositionY * sourceWidth + sourcePositionX;
                for (var j = 0; j < 4; j++) {
                    var pixelPos = sourcePixelPos;
                    for (var i = 0; i < 4; i++) {
                        newColor += sourcePixels[pixelPos];
                        pixelPos++;
                    }
                    sourcePixelPos += sourceWidth;
                }
                
                newPixels[newPixelPos] = newColor / 16;
                
                sourcePositionX += 4;
            }
            sourcePositionY += 4;
        }

	    dest.SetPixels(newPixels);
	    dest.Apply();
        Util.Log("ELAPSED FOR DOWNSAMPLE 4X: " + (Util.now() - startTime));
	}
	
}
