/*
 * Recycles textures by size: each dictionary maps a "WxH" key to a list of spare textures, and
 * render textures are split by whether they have a depth buffer. Get hands out the first spare, or
 * a new texture if none is left, without clearing it. PutBack appends a texture to the list for
 * its own size.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pools {
	private static Dictionary<string, List<Texture2D>> texturePools = new Dictionary<string, List<Texture2D>>();
	private static Dictionary<string, List<RenderTexture>> renderTexturePools = new Dictionary<string, List<RenderTexture>>();
	private static Dictionary<string, List<RenderTexture>> renderTexturePoolsWithDepth = new Dictionary<string, List<RenderTexture>>();
	private static bool debug = false;
	
	public static RenderTexture GetRenderTexture(Vector2 size, bool hasDepth) {
		if (debug) Util.Log("GET RENDER TEXTURE: " + size.x + " " + size.y);
		// The casts truncate, so a size of 100.7 x 50.2 uses the 100x50 pool.
		var width = (int)size.x;
		var height = (int)size.y;
		
		var dict = renderTexturePools;
		if (hasDepth) dict = renderTexturePoolsWithDepth;
		
		List<RenderTexture> rtList = null;
		if (!dict.TryGetValue(width + "x" + height, out rtList)) {
			rtList = new List<RenderTexture>();
			dict.Add(width + "x" + height, rtList);
		}
		
		lock (rtList) {
			if (rtList.Count > 0) {
				var rt = rtList[0];
				rtList.RemoveAt(0);
				return rt;
			}
		}
	
		// A miss in the depth pool creates a 16-bit depth buffer, which matches the depth > 0
		// check PutBackRenderTexture uses to pick a pool.
		return new RenderTexture(width, height, hasDepth ? 16 : 0);
	}
	
	public static void PutBackRenderTexture(RenderTexture texture) {
		if (texture == null) return;
		
		var width = texture.width;
		var height = texture.height;
		
		List<RenderTexture> rtList = null;
		if (texture.depth > 0) {
			rtList = renderTexturePoolsWithDepth[width + "x" + height];
		} else {
			rtList = renderTexturePools[width + "x" + height];
		}
		lock (rtList) {
			rtList.Add(texture);
		}		
	}
	
	public static Texture2D GetTexture2D(Vector2 size) {
		if (debug) Util.Log("GET TEXTURE2D: " + size.x + " " + size.y);
		var width = (int)size.x;
		var height = (int)size.y;
		
		List<Texture2D> texList = null;
		if (!texturePools.TryGetValue(width + "x" + height, out texList)) {
			texList = new List<Texture2D>();
			texturePools.Add(width + "x" + height, texList);
		}
		
		lock (texList) {
			if (texList.Count > 0) {
				var tex = texList[0];
				texList.RemoveAt(0);
				return tex;
			}
		}

		return new Texture2D(width, height, TextureFormat.RGBA32, false);
	}
	
	public static void PutBackTexture2D(Texture2D texture) {
		if (texture == null) return;
		
		var width = texture.width;
		var height = texture.height;
		
		// The indexer throws KeyNotFoundException if no GetTexture2D call has created a list for
		// this size.
		var texList = texturePools[width + "x" + height];
		lock (texList) {
			texList.Add(texture);
		}		
	}
}
