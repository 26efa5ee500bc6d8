/*
 * Runs an in-game panel that requests generated sprites from PipelineRequester and applies them to
 * world objects, with undo and redo. A generation starts either from a clicked target stored by
 * DoTargetMake or, with multi-select on, from the dropdown entry, which covers every pooled object
 * with that entry's name. The request callback picks one returned texture at random, records the
 * replaced sprite on the undo stack and saves the image through AIDB. DoHandleGeneration then
 * applies it, stores the returned id on the tile placement and sends the positions to other
 * clients. The back button, the dropdown and the B key each clear the stored target, so a target
 * only lasts until one of them fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mirror;
using Newtonsoft.Json;
using UnityEngine.Events;

public class AIUI : MonoBehaviour
{
    public GameObject mainPanel;
    public Button backButton;
    public Button nextButton;
    public Text currentText;

    public Toggle enableAI;
    public Transform buttonLocation;
    public TMP_InputField promptInput;
    public Toggle multiSelectToggle;
    public Toggle useCORS;
    public TMP_Dropdown aiUrlDropdown;
    public Toggle ShowGeneratedPromptToggle;
    public GameObject generatedPromptObj;
    public TMP_Text generatedPromptText;
    public Image inputImage;
    public Image outputImage;
    public TMP_Dropdown inputImagesDropdown;
    public Button generateButton;

    public TMP_Text secondaryInputText;
    public TMP_Text outputText;

    public Toggle aiENableToggle;
    public Button undoButton;
    public Button redoButton;

    public Button generateDescriptionButton;

    /// <summary>
    /// Prompt toggle state saved on entering dropdown option 1 and restored on leaving it.
    /// </summary>
    private bool _prevPromptVal = false;

    /// <summary>
    /// Entries are listed in the dropdown in array order, and lookups match the option text against
    /// Name, so the first entry with a given name wins.
    /// </summary>
    [SerializeField]
    private InputImageObj[] inputImages;
    /// <summary>
    /// Clicked target set by DoTargetMake; while it is non-null the generate button runs
    /// DoTargetGenerate instead of doGenerate.
    /// </summary>
    private SpriteRenderer _lastRend;
    /// <summary>
    /// Name given with the clicked target; it is reset to an empty string together with the target.
    /// </summary>
    private string _spriteName;
    /// <summary>
    /// Set by doGenerate before the request and cleared when its callback runs, so repeat clicks in
    /// between are ignored.
    /// </summary>
    private bool _generating = false;

    /// <summary>
    /// Undo stack: each entry holds the sprite to restore; a new generation pushes here and
    /// clears the redo stack.
    /// </summary>
    private Stack<AIActions> _actions = new Stack<AIActions>();
    /// <summary>
    /// Redo stack: entries popped by undo, each now holding the sprite that undo replaced, so redo
    /// can swap it back.
    /// </summary>
    private Stack<AIActions> _undoneActions = new Stack<AIActions>();

    // Start is called before the first frame update
    void Start()
    {
        // The panel starts hidden; the B key or DoTargetMake opens it.
        mainPanel.SetActive(false);
        //setup dropdown of images
        List<TMP_Dropdown.OptionData> output = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < inputImages.Length; i++)
        {
            output.Add(new TMP_Dropdown.OptionData(inputImages[i].Name));
        }
        inputImagesDropdown.AddOptions(output);
        inputImagesDropdown.value = 0;
        // Called directly because the dropdown listener that normally refreshes the preview is
        // only added further down.
        SetInputImage();

        // Seeds the saved value, so leaving option 1 before ever entering it restores the current
        // state.
        _prevPromptVal = ShowGeneratedPromptToggle.isOn;

        // Switching models into or out of option 1 hides or restores the prompt toggle through
        // colourChangeToggleUpdate.
        aiUrlDropdown.onValueChanged.AddListener(delegate {
            colourChangeToggleUpdate();
        });

        ShowGeneratedPromptToggle.onValueChanged.AddListener(delegate {
            //turn off the prompt if turning this on in colour changer
            if(aiUrlDropdown.value == 1) ShowGeneratedPromptToggle.isOn = false;
        });

        //setup listeners
        backButton.onClick.AddListener(() => {
            // Dropping the target makes the next generate fall back to the dropdown path.
            ClearDoTargetMake();
            mainPanel.SetActive(false);
        });

        // A manual pick replaces any clicked target, then the preview shows the new entry's image.
        inputImagesDropdown.onValueChanged.AddListener(delegate {
            ClearDoTargetMake();
            SetInputImage();
        });
        generateButton.onClick.AddListener(() => {
            if(_generating) return;
            // A clicked target takes priority; with multi-select off only a clicked target is
            // generated.
            if(_lastRend) DoTargetGenerate();
            else if(multiSelectToggle.isOn) doGenerate();
        });

        undoButton.onClick.AddListener(() => {
            // Undo pops the latest entry, finds the renderers it names and swaps their sprite with
            // the stored one.
            if(_actions.Count > 0) {
                AIActions lastAction = _actions.Pop();

                List<SpriteRenderer> rends = new List<SpriteRenderer>();

                // The pool is found by comparing PoolName to each pool's data name. There is no
                // break, so the last matching pool supplies the renderers, and with no match the
                // list stays empty.
                for (int i = 0; i < PipelineRequester.getInstance.objectPools.Count; i++)
                {
                    if(lastAction.PoolName == PipelineRequester.getInstance.objectPools[i].data.name) rends = PipelineRequester.getInstance.objectPools[i].getObjectsOfName(lastAction.ObjectName);
                }
                
                // With no matching renderers the popped entry is not pushed anywhere, so it drops
                // out of both stacks.
                if(rends.Count > 0) {
                    // The current sprite is read from the first renderer before overwriting and
                    // stored back into the entry, so the entry holds the sprite to switch to next.
                    // Example: the entry holds A while the objects show B; after undo the objects
                    // show A, and the entry, now on the redo stack, holds B.
                    Sprite tempSprite = rends[0].sprite;
                    for (int i = 0; i < rends.Count; i++) rends[i].sprite = lastAction.PrevSprite;
                    outputImage.sprite = lastAction.PrevSprite;

                    lastAction.PrevSprite = tempSprite;
                    _undoneActions.Push(lastAction);
                }
            }
        });

        redoButton.onClick.AddListener(() => {
            // Mirror of undo: the same lookup and swap, moving the entry back onto the undo stack.
            if(_undoneActions.Count > 0) {
                AIActions nextAction = _undoneActions.Pop();
                List<SpriteRenderer> rends = new List<SpriteRenderer>();

                for (int i = 0; i < PipelineRequester.getInstance.objectPools.Count; i++)
                {
                    if(nextAction.PoolName == PipelineRequester.getInstance.objectPools[i].data.name) rends = PipelineRequester.getInstance.objectPools[i].getObjectsOfName(nextAction.ObjectName);
                }
                
                if(rends.Count > 0) {
                    Sprite tempSprite = rends[0].sprite;
                    for (int i = 0; i < rends.Count; i++) rends[i].sprite = nextAction.PrevSprite;
                    outputImage.sprite = nextAction.PrevSprite;

                    nextAction.PrevSprite = tempSprite;
                    _actions.Push(nextAction);
                }
            }
        });

        // The button is optional. When present, it asks for a description using the dropdown
        // entry's type and name plus the prompt text.
        if (generateDescriptionButton != null) {
            generateDescriptionButton.onClick.AddListener(() => {
                InputImageObj obj = getInputData();
                PipelineRequester.getInstance.GenerateDescription(obj.Type, promptInput.text, obj.Name);
            });
        }
    }

    /// <summary>
    /// Generates for the dropdown entry; the result is applied to every pooled object whose name
    /// equals the entry's Name.
    /// </summary>
    private void doGenerate() {
        InputImageObj iio = getInputData();

        // No dropdown entry matches the selected text, so nothing is requested and the busy flag
        // stays clear.
        if(iio == null) return;

        _generating = true;

        //create callback for LoadImage
        //load all images
        PipelineRequester.LoadImageCallback callback = delegate (TextureObject[] textures, string[] b64Strings) {
            // Cleared first, so the button works again even if no renderers match below.
            _generating = false;

            // Random.Range with int bounds excludes the upper one, so any returned index can be
            // chosen; the base64 string at the same index is the one saved later.
            int selectedIndex = UnityEngine.Random.Range(0, textures.Length);
            Texture2D tex2d = textures[selectedIndex].texture;
            // The sprite covers the whole texture and is pivoted at its centre.
            Sprite sprite = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f));

            // The preview updates at once, but world objects only change after the save callback.
            outputImage.sprite = sprite;

            //do an action and set the back and forth
            List<SpriteRenderer> rends = new List<SpriteRenderer>();

            for (int i = 0; i < PipelineRequester.getInstance.objectPools.Count; i++)
            {
                // The pool name is the entry name with every digit removed and spaces trimmed. For
                // example, "Tree 2" finds pool "Tree" and then the objects named "Tree 2".
                if(Regex.Replace(iio.Name, @"\d", string.Empty).Trim() == PipelineRequester.getInstance.objectPools[i].data.name) rends = PipelineRequester.getInstance.objectPools[i].getObjectsOfName(iio.Name);
            }
            
            // The undo entry records the first renderer's current sprite, and a new generation
            // empties the redo stack.
            if(rends.Count > 0) {
                _actions.Push(new AIActions(Regex.Replace(iio.Name, @"\d", string.Empty).Trim(), iio.Name , rends[0].sprite));
                _undoneActions.Clear();

                // The chosen image is saved with its pixel size; the id returned by the save is
                // what DoHandleGeneration stores and broadcasts.
                AIDB.getInstance.SaveSprite("1234", b64Strings[selectedIndex], 1, sprite.texture.width, sprite.texture.height, (SpriteId spriteId) => {
                    DoHandleGeneration(rends, spriteId, sprite);
                });
            }
            
        };

        (string[], string, float[], float[], string[]) inputInfo = PipelineRequester.getInstance.pipelineInfoData.getAllInputImages(iio.Type);
        // getAllInputImages returns parallel arrays. The index of the entry's name in the fifth
        // array selects the row, falling back to row 0 when the name is absent. The third and
        // fourth values are cast to int for the requested size, so 32.9 becomes 32.
        int selectionIndex = 0;
        for (int i = 0; i < inputInfo.Item5.Length; i++)
        {
            if(inputInfo.Item5[i] == iio.Name) {
                selectionIndex = i;
                break;
            }
        }
        (string, char, float, float) propData = (inputInfo.Item1[selectionIndex], inputInfo.Item2[selectionIndex], inputInfo.Item3[selectionIndex], inputInfo.Item4[selectionIndex]);

        (int, int)[] spriteSizes = { ((int)propData.Item3, (int)propData.Item4) };

        //get output sprite from the name
        PipelineRequester.getInstance.LoadImage(iio.Name, iio.URL, 
                                                spriteSizes, 
                                                promptInput.text, 
                                                callback,
                                                iio.Type,
                                                "none",
                                                7.5f,
                                                0.8f,
                                                "asset");
    }

    /// <summary>
    /// Shows the preview image of the first entry whose Name equals the selected option text; with
    /// no match the old preview stays.
    /// </summary>
    private void SetInputImage()
    {
        //find inputImage with name
        string name = inputImagesDropdown.options[inputImagesDropdown.value].text;

        for (int i = 0; i < inputImages.Length; i++)
        {
            if(inputImages[i].Name == name)
            {
                inputImage.sprite = inputImages[i].InputImage;
                break;
            }
        }
    }

    /// <summary>
    /// Resolves the selected option to its entry by the same name match, or returns null when none
    /// matches; doGenerate stops on null.
    /// </summary>
    public InputImageObj getInputData()
    {
        string name = inputImagesDropdown.options[inputImagesDropdown.value].text;

        for (int i = 0; i < inputImages.Length; i++)
        {
            if(inputImages[i].Name == name)
            {
                return inputImages[i];
            }
        }

        return null;
    }

    /// <summary>
    /// On entering option 1 the prompt toggle state is saved and the toggle forced off. Any other
    /// value restores the saved state, so switching between 0 and 2 also reapplies it.
    /// </summary>
    private void colourChangeToggleUpdate() {
        if(aiUrlDropdown.value == 1) {
            _prevPromptVal = ShowGeneratedPromptToggle.isOn;
            ShowGeneratedPromptToggle.isOn = false;
        } else {
            ShowGeneratedPromptToggle.isOn = _prevPromptVal;
        }
    }

    /// <summary>
    /// Options 0 and 2 share the first endpoint; 1 and any other value use the second.
    /// </summary>
    public string getModelURL()
    {
        int selected = aiUrlDropdown.value;
        
        if(selected == 0 || selected == 2) {
            return "https://ai-prod.sprites.example/predictions";
        } else {
            return "https://recolor.sprites.example/predictions";
        }
    }

    public bool aiIsEnabled()
    {
        return aiENableToggle.isOn;
    }

    /// <summary>
    /// Dropdown indices map as 0 for isMagendaModel, 1 for the colour changer and 2 for the tile
    /// model. Adding or reordering options shifts these checks and getModelURL.
    /// </summary>
    public bool isColourChangerOn() {
        return aiUrlDropdown.value == 1;
    }

    public bool isTileModel() {
        return aiUrlDropdown.value == 2;
    }

    public bool isMagendaModel()
    {
        return aiUrlDropdown.value == 0;
    }

    /// <summary>
    /// K toggles the button holder and B opens the panel without a target; because of the else-if,
    /// K wins when both are pressed in the same frame.
    /// </summary>
    void Update()
    {
        //if the player wants to open the panel
        if(Input.GetKeyDown(KeyCode.K))
        {
            //toggle active for panel and button
            buttonLocation.gameObject.SetActive(!buttonLocation.gameObject.activeSelf);
        } else if(Input.GetKeyDown(KeyCode.B)) {
            ClearDoTargetMake();
            mainPanel.SetActive(true);
        }
    }

    public void ShowGeneratedPrompt(string inputText, string text)
    {
        // The shown input is rebuilt from the prompt field and the target name with digits
        // stripped, replacing whatever inputText was passed. For example, prompt "red" and name
        // "Rock3" show "red Rock".
        inputText = promptInput.text + " " + Regex.Replace(_spriteName, @"\d", string.Empty).Trim();

        secondaryInputText.text = inputText;
        outputText.text = text;
    }

    public void CloseGeneratedPrompt()
    {
        generatedPromptText.text = string.Empty;
    }

    /// <summary>
    /// Records an entry for changes made elsewhere; unlike the generation paths, it leaves the redo
    /// stack intact.
    /// </summary>
    public void AddAIAction(string poolName, string objectName, Sprite prevSprite) {
        _actions.Push(new AIActions(poolName, objectName, prevSprite));
    }

    /// <summary>
    /// Points the panel at a clicked object: selects the matching option, opens the panel and
    /// stores the target.
    /// </summary>
    public void DoTargetMake(SpriteRenderer lastRend, string spriteName)
    {
        //update dropdown
        for (int i = 0; i < inputImagesDropdown.options.Count; i++)
        {
            if(inputImagesDropdown.options[i].text == spriteName)
            {
                // Changing the value fires the dropdown listener, which clears the target and
                // updates the preview, so the target is assigned only after that. With no matching
                // option the selection stays as it was.
                inputImagesDropdown.value = i;
                break;
            }
        }

        mainPanel.SetActive(true);
        ClearDoTargetMake();
        _lastRend = lastRend;
        _spriteName = spriteName;
    }

    /// <summary>
    /// Generates for the clicked renderer only. It uses its GameObject tag as the type and always
    /// takes the first row returned for that type, passing that row's first value as the URL
    /// argument.
    /// </summary>
    private void DoTargetGenerate()
    {
        SpriteRenderer rend = _lastRend;
        string spriteName = _spriteName;
        GameObject obj = rend.gameObject;
        // The tag selects the input data row and is appended to the shared prompt text.
        string type = obj.tag;

        PipelineRequester.LoadImageCallback callback = delegate (TextureObject[] textures, string[] b64Strings) {
            int selectedIndex = UnityEngine.Random.Range(0, textures.Length);
            Texture2D tex2d = textures[selectedIndex].texture;
            Sprite sprite = Sprite.Create(tex2d, new Rect(0.0f, 0.0f, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f));

            //do an action and set the back and forth
            // The target taken when generate was pressed, since back or the dropdown clears it.
            spriteName = spriteName.GetCleanName();

            // The object name keeps its digits for the undo lookup while the pool name drops them.
            // For example, clean name "Bush2" gives pool "Bush" and object "Bush2".
            string cleanActionName = spriteName;
            spriteName = Regex.Replace(spriteName, @"\d", string.Empty).Trim();
            // Captures the sprite before it is replaced below, so undo can restore it.
            _actions.Push(new AIActions(spriteName, cleanActionName, rend.sprite));
            _undoneActions.Clear();

            
            // Unlike doGenerate, this renderer and the preview change before the save finishes;
            // DoHandleGeneration then sets the same sprite again and syncs it.
            rend.sprite = sprite;
            outputImage.sprite = sprite;

            // save in database
            AIDB.getInstance.SaveSprite("1234", b64Strings[selectedIndex], 1, sprite.texture.width, sprite.texture.height, (SpriteId spriteId) => {
                DoHandleGeneration(new List<SpriteRenderer>(){rend}, spriteId, sprite);
            });
        };

        (string[], string, float[], float[], string[]) allInputInfo = PipelineRequester.getInstance.pipelineInfoData.getAllInputImages(type);
        //now the normal
        (string, char, float, float) propData = (allInputInfo.Item1[0], allInputInfo.Item2[0], allInputInfo.Item3[0], allInputInfo.Item4[0]);
        (int, int)[] spriteSizes = { ((int)propData.Item3, (int)propData.Item4) };

        //get output sprite from the name
        PipelineRequester.getInstance.LoadImage(_spriteName, propData.Item1, 
                                                spriteSizes, 
                                                PipelineRequester.getInstance.GetPromptText + " " + type,
                                                callback,
                                                type,
                                                "none",
                                                7.5f,
                                                0.8f,
                                                "asset");
    }

    /// <summary>
    /// Applies a saved sprite to the renderers, records its id at each renderer's position on the
    /// current biome, then sends all positions in one message to other clients. It needs a local
    /// player with SyncEditing, a current biome that is a TilePlacement (the cast throws otherwise)
    /// and at least one renderer, whose clean name is sent as the object name.
    /// </summary>
    private void DoHandleGeneration( List<SpriteRenderer> rends, SpriteId spriteId, Sprite sprite)
    {
        var localPlayer = NetworkClient.localPlayer;
        SyncEditing syncEditing = localPlayer.GetComponent<SyncEditing>();

        List<AIData> data = new List<AIData>();

        //name for the input image
        string objName = rends[0].gameObject.GetCleanName();

        TilePlacement tilePlacement = (TilePlacement)WorldBuilder.getInstance.currentBiome;
        // set the tiles clientside here
        for (int i = 0; i < rends.Count; i++)
        {
            rends[i].sprite = sprite;
            tilePlacement.SetCustomSpriteId(rends[i].gameObject.GetCleanName(), rends[i].transform.position.x, rends[i].transform.position.y, spriteId.id);

            // Positions serialize as a JSON array; for example, objects at (1,2) and (3,4) give
            // [{"X":1.0,"Y":2.0},{"X":3.0,"Y":4.0}].
            data.Add(new AIData(rends[i].transform.position.x, rends[i].transform.position.y));
        }
        
        //then send that info to other clients
        syncEditing.EditAITexture(JsonConvert.SerializeObject(data), objName, spriteId.id);
    }

    /// <summary>
    /// Resets the target, so the next generate uses the multi-select path.
    /// </summary>
    private void ClearDoTargetMake()
    {
        _lastRend = null;
        _spriteName = string.Empty;
    }
}
