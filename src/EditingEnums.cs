public enum EditingTool { SelectTool, EraserTool, Hand, AreaSelect, CloneStampTool, MaskSelect }

public enum LayerEditing { None, Tile, Layer1, Layer2, Layer3, Layer4 }

public enum SceneBiome { Forest, Dungeon }
