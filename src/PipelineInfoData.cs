/*
 * Stores image entries as an asset and looks them up by type string. Each entry keeps parallel
 * arrays of image strings, widths, heights and sprite names. The lookups scan the entries in order
 * and use the first entry whose type matches. getInputImage returns one randomly chosen index
 * across all four arrays, while getAllInputImages returns the whole arrays. If no type matches,
 * both return the default tuple.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/PipelineInfoData", order = 1)]
public class PipelineInfoData : ScriptableObject
{
    [SerializeField] private InputImage[] inputImages;

    public (string,string,float,float,string) getInputImage(string type){
        for(int i =0;i < inputImages.Length;i++){
            if(inputImages[i].type == type){
                // The integer overload of Random.Range excludes its upper bound, so the index
                // falls in 0..images.Length-1. This needs a non-empty images array, and width,
                // height and spriteName must each be at least as long as images.
                var randomIndex = UnityEngine.Random.Range(0,inputImages[i].images.Length);
                return(
                    inputImages[i].images[randomIndex],
                    inputImages[i].req_type,
                    inputImages[i].width[randomIndex],
                    inputImages[i].height[randomIndex],
                    inputImages[i].spriteName[randomIndex]
                    );
            }
        }

        // No match yields nulls for the strings and 0 for the floats.
        return default;
    }

    public (string[] inputImages,string,float[] widths,float[] heights,string[] stringInputs) getAllInputImages(string type){
        for(int i =0;i < inputImages.Length;i++){
            if(inputImages[i].type == type){
                // These are the entry's own arrays, so any change a caller makes to them changes
                // the asset's data.
                return(
                    inputImages[i].images,
                    inputImages[i].req_type,
                    inputImages[i].width,
                    inputImages[i].height,
                    inputImages[i].spriteName
                    );
            }
        }

        return default;
    }

    [System.Serializable]
    public class InputImage{
        public string type;
        /// <summary>
        /// Entries created in the inspector or in code start with "asset" until it is set
        /// otherwise.
        /// </summary>
        public string req_type = "asset";
        public string[] images;
        public float[] width;
        public float[] height;
        public string[] spriteName;
    }
}
