/*
 * Reads launch arguments once in a persistent singleton and exposes the --port value.
 */
using UnityEngine;

public class ArgumentReader : MonoBehaviour
{
    public static ArgumentReader getInstance;

    public ushort port { get; private set; }

    /// <summary>
    /// The first instance survives scene loads and becomes getInstance; any later one destroys its
    /// GameObject.
    /// </summary>
    void Awake()
    {
        // Check if instance already exists
        if (getInstance != null)
            Destroy(gameObject);
        else
        {
            // Make a singleton and set this as the instance
            DontDestroyOnLoad(this);
            getInstance = this;

            string[] args = System.Environment.GetCommandLineArgs();

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port")
                {
                    // Reads the next argument, so "--port 7777" gives 7777; ushort.Parse throws
                    // for text outside 0 to 65535.
                    port = ushort.Parse(args[i + 1]);
                    Debug.Log("Port: " + args[i + 1]);
                }

                else if (args[i] == "--empty")
                {
                    bool empty = bool.Parse(args[i + 1]);
                }
                else if (args[i] == "--mapId") 
                {
                    string mapId = args[i + 1];
                }
            }
        }
    }
}
