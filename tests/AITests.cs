/*
 * Drives the AI sprite tools end to end against the in-memory web services. Each test joins a
 * world as a logged-in player, works the panel through named buttons, toggles, dropdowns and mouse
 * clicks, and polls the engine loop for replies. Generated sprites are told from the originals by
 * texture width (32 against 16), and persisted ones by the custom sprite ids in the saved biome.
 * Every test ends by checking that the loop recorded no exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AITests : EngineTest
{
    /// <summary>
    /// Throws InvalidCastException if the current biome is not a TilePlacement.
    /// </summary>
    static TilePlacement Biome => (TilePlacement)WorldBuilder.getInstance.currentBiome;
    /// <summary>
    /// First throws if no pool has that data name, so a misspelt pool fails loudly rather than
    /// passing with an empty list.
    /// </summary>
    static List<SpriteRenderer> Pooled(string pool, string name) => Biome.getObjectPools().First(p => p.data.name == pool).getObjectsOfName(name);
    static void Click(string button) => Find<Button>(button).onClick.Invoke();
    /// <summary>
    /// Matches by prefix, so "Tree " covers "Tree 1", "Tree 2" and so on. Single() on the distinct
    /// ids then asserts that they all share one id, with "" meaning none stored.
    /// </summary>
    static string[] SpriteIds(string type) => Biome.SaveBiome().props.Where(p => p.type.StartsWith(type)).Select(p => p.customSpriteId).Distinct().ToArray();
    /// <summary>
    /// The condition is never true, so this always runs to the 60 limit. It lets late replies land
    /// before asserting that nothing changed.
    /// </summary>
    static void Wait() => EngineLoop.RunUntil(() => false, 60);

    /// <summary>
    /// The services start before login and load. AIEnable is set after the world loads and before
    /// waiting for the player, so aiAtBuild decides whether pools are generated at build.
    /// </summary>
    static void Join(bool aiAtBuild = false, bool stepByStep = false)
    {
        StartWebServices();
        LogIn("alice");
        Load("World");
        Find<Toggle>("AIEnable").isOn = aiAtBuild;
        PipelineRequester.getInstance.stepByStep = stepByStep;
        Until(() => NetworkClient.localPlayer);
    }

    /// <summary>
    /// The panel must open on B even with AI off, as the false call in
    /// StepByStepOrAIOffRequestsNothing also asserts.
    /// </summary>
    static void OpenPanel(bool ai = true)
    {
        Find<Toggle>("AIEnable").isOn = ai;
        EngineLoop.PressKey(KeyCode.B);
        EngineLoop.Frame();
        Assert.True(EngineLoop.Find("AIMain").activeSelf);
    }

    static Sprite Generate(List<SpriteRenderer> rends)
    {
        Click("Generate");
        // The first wait is for every renderer to reach the generated width.
        Until(() => rends.All(r => r.sprite.texture.width == 32));
        Sprite made = Find<Image>("OutputImage").sprite;
        // The second wait is for every renderer to move off the sprite shown in OutputImage. The
        // returned sprite is therefore a later one, not the one first shown in the panel.
        Until(() => rends.All(r => r.sprite != made && r.sprite.texture.width == 32));
        return rends[0].sprite;
    }

    [Fact]
    public void GenerateGivesEveryPooledObjectOfTheNameTheStoredSpriteAndSyncsIt()
    {
        Join();
        OpenPanel();
        Find<TMP_InputField>("AIPrompt").text = "snowy";
        List<SpriteRenderer> trees = Pooled("Tree", "Tree 1");
        Generate(trees);
        // Only the selected name changes; the other tree name keeps its 16-wide originals.
        Assert.All(Pooled("Tree", "Tree 2"), r => Assert.Equal(16, r.sprite.texture.width));
        string id = SpriteIds("Tree 1").Single();
        SpriteData stored = null;
        AIDB.getInstance.GetSpriteData(id, d => stored = d);
        Until(() => stored != null);
        // The server echoes back what was posted: 32x32, in collection.
        Assert.Equal((32, 32, 1), (stored.width, stored.height, stored.isInCollection));
        Assert.Equal("", SpriteIds("Tree 2").Single());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ClickingASpriteOffersItAndYesRegeneratesOnlyThatSprite()
    {
        Join();
        Find<Toggle>("AIEnable").isOn = true;
        // Index 5 picks one particular tree among several of that name, so the test can show that
        // the others stay untouched.
        SpriteRenderer tree = Pooled("Tree", "Tree 2")[5];
        EngineLoop.SetMouse(tree.transform.position.x, tree.transform.position.y);
        EngineLoop.PressMouse();
        EngineLoop.Frame();
        Assert.True(EngineLoop.Find("TargetPanel").activeSelf);
        Assert.Equal("Tree 2", Find<Text>("TargetText").text);
        Click("TargetNo");
        Assert.False(EngineLoop.Find("TargetPanel").activeSelf);

        // The mouse is still over the tree, so a second press reopens the target panel without
        // moving.
        EngineLoop.PressMouse();
        EngineLoop.Frame();
        Click("TargetYes");
        Assert.False(EngineLoop.Find("TargetPanel").activeSelf);
        Assert.True(EngineLoop.Find("AIMain").activeSelf);
        var images = Find<TMP_Dropdown>("InputImages");
        // Yes preselects the clicked sprite's name in the input dropdown.
        Assert.Equal("Tree 2", images.options[images.value].text);
        Click("Generate");
        Until(() => tree.sprite.texture.width == 32);
        Wait();
        // Exactly one renderer is regenerated, and the one saved prop with an id sits at the
        // clicked tree's position.
        Assert.Single(Pooled("Tree", "Tree 2"), r => r.sprite.texture.width == 32);
        PropData saved = Biome.SaveBiome().props.Single(p => !string.IsNullOrEmpty(p.customSpriteId));
        Assert.Equal((tree.transform.position.x, tree.transform.position.y), (saved.loc.Item1, saved.loc.Item2));

        // In edit mode the same click must no longer offer the target.
        Find<Toggle>("EditMode").isOn = true;
        EngineLoop.PressMouse();
        EngineLoop.Frame();
        Assert.False(EngineLoop.Find("TargetPanel").activeSelf);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void BackWhileATargetIsGeneratingKeepsThatTargetAndItsUndo()
    {
        Join();
        Find<Toggle>("AIEnable").isOn = true;
        SpriteRenderer tree = Pooled("Tree", "Tree 2")[5];
        Sprite old = tree.sprite;
        EngineLoop.SetMouse(tree.transform.position.x, tree.transform.position.y);
        EngineLoop.PressMouse();
        EngineLoop.Frame();
        Click("TargetYes");
        Click("Generate");
        // Back is pressed before the reply arrives. The reply still lands on the target, and undo
        // must return the very same Sprite instance.
        Click("AIBack");
        Until(() => tree.sprite.texture.width == 32);
        Wait();
        Click("AIUndo");
        Assert.Same(old, tree.sprite);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void MultiSelectOffWithoutATargetGeneratesNothing()
    {
        Join();
        OpenPanel();
        // With multi-select off and no clicked target, Generate has nothing to apply to.
        Find<Toggle>("MultiSelect").isOn = false;
        Click("Generate");
        Wait();
        Assert.All(Pooled("Tree", "Tree 1"), r => Assert.Equal(16, r.sprite.texture.width));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void PoolsWhoseRendererSitsOnAChildGetGeneratedTextures()
    {
        Join();
        Find<Toggle>("AIEnable").isOn = true;
        // The renderer is on the child "Art", not on the root that holds Prop.
        GameObject prefab = EngineLoop.Prefab(() =>
        {
            var root = new GameObject("Tree 9");
            root.AddComponent<Prop>();
            var art = new GameObject("Art");
            art.transform.SetParent(root.transform);
            art.AddComponent<SpriteRenderer>().sprite = Scenes.Art("tree");
            return root;
        });
        // amountPool 2 is why each pass waits for exactly two 32-wide renderers.
        var pool = new ObjectPool { data = new ObjPoolData { name = "Tree", type = "tree", useAI = true, amountPool = 2, objectsToPool = new[] { new ObjPoolData.ObjectToPool { obj = prefab } } } };
        foreach (bool stepByStep in new[] { true, false })
        {
            // step by step loads the prefabs first and textures come after; else textures come first
            pool.Run(stepByStep);
            // Only the step-by-step pass asks for textures itself; the other pass relies on Run.
            if (stepByStep) pool.GenerateTextures("snowy");
            Until(() => pool.getObjectsOfName("Tree 9").Count(r => r.sprite.texture.width == 32) == 2);
        }
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AIPoolsGetStoredTexturesWhenTheWorldIsBuilt()
    {
        Join(aiAtBuild: true);
        List<SpriteRenderer> trees = Pooled("Tree", "Tree");
        Until(() => trees.All(r => r.sprite.texture.width == 32));
        // All trees share one non-empty stored id. Grass is not an AI pool, so it stays 16 wide.
        Assert.NotEqual("", SpriteIds("Tree ").Single());
        Assert.All(Pooled("Grass", "Grass"), r => Assert.Equal(16, r.sprite.texture.width));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void StepByStepOrAIOffRequestsNothing()
    {
        Join(aiAtBuild: true, stepByStep: true);
        OpenPanel(false);
        Click("Generate");
        Wait();
        Assert.All(Pooled("Tree", "Tree"), r => Assert.Equal(16, r.sprite.texture.width));
        // Nothing was stored at build either, because stepByStep held back the AI request.
        Assert.Equal("", SpriteIds("Tree ").Single());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void UndoAndRedoSwapSpritesAndAnUndoWithoutObjectsIsDropped()
    {
        Join();
        OpenPanel();
        List<SpriteRenderer> trees = Pooled("Tree", "Tree 1");
        Sprite before = trees[0].sprite;
        Sprite after = Generate(trees);
        Click("AIUndo");
        Assert.All(trees, r => Assert.Same(before, r.sprite));
        Assert.Same(before, Find<Image>("OutputImage").sprite);
        Click("AIRedo");
        Assert.All(trees, r => Assert.Same(after, r.sprite));

        var images = Find<TMP_Dropdown>("InputImages");
        // FindIndex gives -1 if the name is absent, which the dropdown clamps to option 0.
        images.value = images.options.FindIndex(o => o.text == "Mashroom 1");
        List<SpriteRenderer> mushrooms = Pooled("Mashroom", "Mashroom 1");
        Generate(mushrooms);
        foreach (SpriteRenderer r in mushrooms) Biome.RemoveProp("Mashroom 1", r.transform.position.x, r.transform.position.y);
        EngineLoop.Frame();
        Assert.Empty(Pooled("Mashroom", "Mashroom 1"));
        // This undo hits the mushroom step, whose objects are gone, so the trees stay as
        // generated. Only the next undo reverts them.
        Click("AIUndo");
        Assert.All(trees, r => Assert.Same(after, r.sprite));
        Click("AIUndo");
        Assert.All(trees, r => Assert.Same(before, r.sprite));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ModelDropdownPicksTheColourChangerAndDescribeShowsADescription()
    {
        Join();
        OpenPanel();
        Find<TMP_InputField>("AIPrompt").text = "snowy";
        Click("Describe");
        Until(() => Find<TMP_Text>("OutputText").text != "");
        // The server builds the description as "A <prompt> <type>…", so the prompt must appear in
        // it.
        Assert.Contains("snowy", Find<TMP_Text>("OutputText").text);

        var model = Find<TMP_Dropdown>("AIModel");
        var show = Find<Toggle>("ShowPrompt");
        // Choosing model 1 forces ShowPrompt off and keeps it off. Going back to model 0 restores
        // it to on.
        model.value = 1;
        Assert.False(show.isOn);
        show.isOn = true;
        Assert.False(show.isOn);
        List<SpriteRenderer> trees = Pooled("Tree", "Tree 1");
        Sprite old = trees[0].sprite;
        Click("Generate");
        Until(() => trees.All(r => r.sprite != old));
        // Recolour replies use the first input image's PNG size. With 16-wide inputs, the sprites
        // change but stay 16 wide.
        Assert.All(trees, r => Assert.Equal(16, r.sprite.texture.width));
        Assert.NotEqual("", SpriteIds("Tree 1").Single());
        model.value = 0;
        Assert.True(show.isOn);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AFailedRequestKeepsThePanelGenerating()
    {
        Join();
        OpenPanel();
        // Clearing this variable makes the next request fail and log "Error: ".
        Environment.SetEnvironmentVariable("WEB_STANDIN_URL", null);
        Click("Generate");
        Until(() => EngineLoop.Logs.Any(l => l.StartsWith("Error: ")));
        StartWebServices();
        // With the services back, this second Generate still changes no tree, showing that the
        // panel is stuck in its generating state.
        Click("Generate");
        Wait();
        Assert.All(Pooled("Tree", "Tree 1"), r => Assert.Equal(16, r.sprite.texture.width));
        Assert.Empty(EngineLoop.Exceptions);
    }
}
