/*
 * Builds a square biome map of n by n integer codes from a seed and saves it as comma-separated
 * text in a "Worlds" folder under the data path. It then reads the file back and paints each code
 * onto its biome tilemap, adding random trees, rocks and items. Start runs the whole chain and
 * then asks the SpawnManager to spawn objects when this instance is owned. Size, name and seed
 * come from PlayerPrefs in Awake and can be pushed to all clients through a command followed by a
 * client RPC. Generation and decoration draw from one Random sequence seeded in GenerateMap, so
 * the same seed, size and inspector settings give the same world.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Text;
using System.IO;
using Mirror;

public class LazyFloodFill: NetworkBehaviour
{
    // ==================TILEMAPS==================
    [SerializeField] Tilemap SwampMap;
    [SerializeField] Tilemap PlainMap;
    [SerializeField] Tilemap DesertMap;
    [SerializeField] Tilemap DarkPlainsMap;
    [SerializeField] Tilemap SnowMap;
    [SerializeField] Tilemap WaterMap;
    [SerializeField] Tilemap Nature;
    [SerializeField] Tilemap NatureNotCollider;
    [SerializeField] Tilemap NatureNotColliderUp;


    /// <summary>
    /// Indexed by the biome code stored in each map cell. Its length sets how many codes
    /// GenerateMap can seed.
    /// </summary>
    [SerializeField] public TileBase[] bordes; // 0 agua - 1 arena - 2 plains - 3 desert - 4 snow - 5 darkPlain - 6 swamp
    [SerializeField] public TileBase[] nature; // 0 pItems - 1 pItems2 - 2 sItems - 3 dItems - 4 dItems2 - 5 pItems3 - 6 sItems2 - 7 rock
    [SerializeField] public TileBase[] snowTreeAndRocks;
    [SerializeField] public TileBase[] plainTreeAndRocks;
    [SerializeField] public TileBase[] driedTreeAndRocks;

    /// <summary>
    /// Decoration odds divisor: a roll of Random.Range(0, natureProb) hits one given value with
    /// chance 1/natureProb, so 50 gives 2%. Trees roll over natureProb*3 and snow rocks over
    /// natureProb*2.
    /// </summary>
    [SerializeField] public int natureProb = 50;
    

    // ==================PROGRAMMING THINGS==================

    [SerializeField] int indiceDeProb = 1;

    /// <summary>
    /// Number of flood-fill sweeps over the interior cells in GenerateMap.
    /// </summary>
    [SerializeField] int Iter = 10;

    /// <summary>
    /// Side length of the map in cells. It also bounds the text conversion loops, so the saved file
    /// must match it.
    /// </summary>
    [SyncVar] public int n;
    [SyncVar] private string worldName;

    [SyncVar] public int seed;

    private string extension = ".world";
    private SpawnManager spawnManager;


    /// <summary>
    /// The PlayerPrefs values are written by the world settings screen. The defaults give a 100 by
    /// 100 map named "newWorld" with seed 0. The size and seed strings must parse as integers, or
    /// int.Parse throws.
    /// </summary>
    private void Awake ()
    {
        this.n = int.Parse(PlayerPrefs.GetString("MapSize", "100"));
        this.worldName = PlayerPrefs.GetString("MapName", "newWorld");
        this.seed = int.Parse(PlayerPrefs.GetString("MapSeed", "0000"));

        // Sends the local values to the server, which relays them to every client through
        // RcpRecibirDatos.
        if(isLocalPlayer){
            CmdEnviarDatosDelMapa(this.n,this.worldName, this.seed);
        }
    }

    /// <summary>
    /// The order matters: the file is written before it is read back, and the tiles are placed
    /// before the spawn request.
    /// </summary>
    private void Start() {
        
        string filePath = CrearCarpeta();
        WriteToFile(filePath, GenerateMap());
        Debug.Log("Archivo creado en: " + filePath);
        string mapString =ReadFromFile(filePath);
        LoadBorders(mapString);

        spawnManager = GameObject.Find("SpawnManager").GetComponent<SpawnManager>();

        // Only an instance owned by this client sends the spawn command.
        if (isOwned)
        {
            spawnManager.CmdSpawnObjects();
        }
    }

    private string CrearCarpeta() {
        string directoryPath = Path.Combine(Application.dataPath, "Worlds");
        if (!Directory.Exists(directoryPath))
        {
            // Crear el directorio si no existe
            Directory.CreateDirectory(directoryPath);
            Debug.Log("Carpeta creada exitosamente.");
        }

        // Path.GetFileName drops any directory part of worldName, so the file lands directly in
        // Worlds, e.g. "newWorld.world".
        string fileName = Path.GetFileName(worldName + extension);
        string filePath = Path.Combine(directoryPath, fileName);
        Debug.Log("Ruta completa del archivo: " + filePath);
        return filePath;
    }

    [Command]
    public void CmdEnviarDatosDelMapa(int size, string name, int seed0)
    {
        RcpRecibirDatos(size,name,seed0);
    }

    [ClientRpc]
    private void RcpRecibirDatos(int size, string name, int seeds)
    {
        this.n = size;
        this.worldName = name;
        this.seed = seeds;
    }
    /// <summary>
    /// Logs and rethrows, so a write failure stops Start before the map is read or painted.
    /// </summary>
    private void WriteToFile(string filePath, string data) {
        try {
            using (StreamWriter writer = new StreamWriter(filePath)) {
                writer.Write(data);
            }
        } catch (System.Exception e) {
            Debug.LogError("Error al escribir en el archivo: " + e.Message);
            throw;
        }
    }
    /// <summary>
    /// A read failure is logged and yields an empty string.
    /// </summary>
    private string ReadFromFile(string filePath) {
        string contentRead = "";
        try {
            using (StreamReader reader = new StreamReader(filePath)) {
                contentRead = reader.ReadToEnd();
            }
        } catch (System.Exception e) {
            Debug.LogError("Error al leer desde el archivo: " + e.Message);
        }
        return contentRead;
    }

    private string GenerateMap() {
        // Seeding here makes every later Random call in GenerateMap and LoadBorders repeat for the
        // same seed.
        Random.InitState(seed);
        int[,] matrix = new int[n,n];
        
        // Stage one: most cells start as code 0. A cell picked by LazyBoolFill gets a random code
        // from 0 to bordes.Length - 1.
        for(int i = 0; i<n;i++){
            for(int j = 0; j<n;j++){
                if(LazyBoolFill(i,j))
                    matrix[i,j] = Random.Range(0,bordes.Length);
                else
                    matrix[i,j] = 0;
            }
        }

        // Stage two: each sweep lets a 0 cell copy a nonzero neighbour. Cells are updated in
        // place, so a code copied into [i,j] can spread further in the same sweep as i and j grow.
        // Edge rows and columns never change.
        for(int k = 0; k<Iter;k++){
            for(int i = 0; i<n;i++){
                for(int j = 0; j<n;j++){
                    if(i-1>=0 && i+1<n && j-1>=0 && j+1<n )
                        matrix[i,j] = FloodFill(matrix[i,j],matrix[i-1,j],matrix[i+1,j],matrix[i,j+1],matrix[i,j-1]);
                    
                }
            }
        }

        // Stage three: a cell whose four neighbours share one code that differs from its own takes
        // that code. For example, a 0 surrounded by 3s becomes 3.
        for(int i = 0; i<n;i++){
            for(int j = 0; j<n;j++){
                int tmp = 0;
                if(i-1>=0 && i+1<n && j-1>=0 && j+1<n ){
                    tmp = matrix[i,j+1];

                    
                    if( matrix[i-1,j]==tmp && matrix[i+1,j]==tmp && matrix[i,j+1]==tmp && matrix[i,j-1]==tmp && tmp!=matrix[i,j])
                        matrix[i,j] = tmp;
                }
            }
        }
        return ArrayToString(matrix);
    }

    /// <summary>
    /// Parses the text back into codes. For each cell it paints a 3 by 3 block of the biome tile
    /// and then rolls for decorations by biome. A Nature tile set later at the same cell replaces
    /// an earlier one.
    /// </summary>
    private void LoadBorders(string mapString) {
        int[,] array = StringToArray(mapString);
        for(int i =0;i<n;i++){
            for(int j =0;j<n;j++){
                TileBase tile = bordes[array[i,j]];

                // Codes 0 and 1 share WaterMap, each with its own tile, and get no decorations.
                if(array[i,j]==0 || array[i,j]==1){
                    SeteadoBordes(WaterMap,tile,i,j);

                }if(array[i,j]==2){
                    SeteadoBordes(PlainMap,tile,i,j);

                    TileBase treeLog = plainTreeAndRocks[0];
                    TileBase treeShadow = plainTreeAndRocks[1];
                    TileBase treeBush = plainTreeAndRocks[2]; 
                    // Two independent tree rolls that share the log and shadow and differ only in
                    // the bush tile.
                    TreeSet(3,i,j,treeLog,treeShadow,treeBush);

                    treeBush = plainTreeAndRocks[3];
                    TreeSet(4,i,j,treeLog,treeShadow,treeBush);
                    
                    TileBase pItems = nature[0];
                    TileBase pItems2 = nature[1];
                    TileBase pItems3 = nature[5];

                    // Each check draws a fresh number, so the three item rolls are independent,
                    // each with chance 1/natureProb.
                    if(Random.Range(0,natureProb)==0){
                        Nature.SetTile(new Vector3Int(i,j,0),pItems);
                    }
                    if(1==Random.Range(0,natureProb)){
                        NatureNotCollider.SetTile(new Vector3Int(i,j,0),pItems2);
                    }
                    if(2==Random.Range(0,natureProb)){
                        Nature.SetTile(new Vector3Int(i,j,0),pItems3);
                    }                   
                }
                if(array[i,j]==3){
                    SeteadoBordes(DesertMap,tile,i,j);

                    TileBase dItems = nature[3];
                    TileBase dItems2 = nature[4];
                    TileBase dItems3 = driedTreeAndRocks[3];
                    TileBase dItems4 = driedTreeAndRocks[4];
                    TileBase dItems5 = driedTreeAndRocks[5];
                    TileBase dItems6 = driedTreeAndRocks[6];

                    if(Random.Range(0,natureProb)==0){
                        Nature.SetTile(new Vector3Int(i,j,0),dItems);
                    }
                    if(1==Random.Range(0,natureProb)){
                        Nature.SetTile(new Vector3Int(i,j,0),dItems2);
                    }
                    // Two-tile desert objects: a base on Nature and a top one row up on
                    // NatureNotColliderUp, each with chance 1/(natureProb*3).
                    if(2==Random.Range(0,natureProb*3)){
                        Nature.SetTile(new Vector3Int(i,j,0),dItems3);
                        NatureNotColliderUp.SetTile(new Vector3Int(i,j+1,0),dItems4);
                    }
                    if(3==Random.Range(0,natureProb*3)){
                        Nature.SetTile(new Vector3Int(i,j,0),dItems5);
                        NatureNotColliderUp.SetTile(new Vector3Int(i,j+1,0),dItems6);
                    }   
                }
                if(array[i,j]==4){
                    SeteadoBordes(SnowMap,tile,i,j);
                    TileBase sItems = nature[2];
                    TileBase sItems2 = nature[6];
                    TileBase snowLog = snowTreeAndRocks[0];
                    TileBase snowLog2 = snowTreeAndRocks[1];
                    TileBase snowLog3 = snowTreeAndRocks[2];

                    TileBase treeRoot1 = snowTreeAndRocks[3];
                    TileBase treeRoot2 = snowTreeAndRocks[4];
                    TileBase treeRoot3 = snowTreeAndRocks[5];

                    TileBase snowRock = snowTreeAndRocks[6];
                    TileBase snowRock2 = snowTreeAndRocks[7];

                    if(Random.Range(0,natureProb)==0){
                        Nature.SetTile(new Vector3Int(i,j,0),sItems);
                    }
                    if(1==Random.Range(0,natureProb)){
                        Nature.SetTile(new Vector3Int(i,j,0),sItems2);
                    }
                    TreeSet(2,i,j,snowLog,snowLog2,snowLog3);
                    TreeSet(3,i,j,treeRoot1,treeRoot2,treeRoot3);


                    //rocks

                    if(4==Random.Range(0,natureProb*2) 
                        && Nature.GetTile(new Vector3Int(i-2,j,0))==null 
                        && Nature.GetTile(new Vector3Int(i-1,j,0))==null 
                        && NatureNotColliderUp.GetTile(new Vector3Int(i,j+2,0))==null 
                        && Nature.GetTile(new Vector3Int(i,j-1,0))==null){
                        
                        // A 2 by 2 rock with its bottom row on Nature and its top row on
                        // NatureNotColliderUp. It is placed with chance 1/(natureProb*2), and only
                        // when the Nature cells one and two to the left and one below are empty
                        // and NatureNotColliderUp two rows up is empty.
                        Nature.SetTile(new Vector3Int(i,j,0),snowRock);
                        Nature.SetTile(new Vector3Int(i+1,j,0),snowRock);

                        NatureNotColliderUp.SetTile(new Vector3Int(i,j+1,0),snowRock2);
                        NatureNotColliderUp.SetTile(new Vector3Int(i+1,j+1,0),snowRock2);
                    }
                }
                if(array[i,j]==5){
                    SeteadoBordes(DarkPlainsMap,tile,i,j);

                    TileBase treeLog = plainTreeAndRocks[0];
                    TileBase treeShadow = plainTreeAndRocks[1];
                    TileBase treeBush = plainTreeAndRocks[2]; 
                    TreeSet(3,i,j,treeLog,treeShadow,treeBush);

                    // Dark plains use bush variant 4 for their second tree roll, where plains use
                    // variant 3.
                    treeBush = plainTreeAndRocks[4];
                    TreeSet(5,i,j,treeLog,treeShadow,treeBush);


                    TileBase pItems = nature[0];
                    TileBase pItems2 = nature[1];
                    TileBase pItems3 = nature[5];

                    if(Random.Range(0,natureProb)==0){
                        Nature.SetTile(new Vector3Int(i,j,0),pItems);
                    }
                    if(1==Random.Range(0,natureProb)){
                        NatureNotCollider.SetTile(new Vector3Int(i,j,0),pItems2);
                    }
                    if(2==Random.Range(0,natureProb)){
                        Nature.SetTile(new Vector3Int(i,j,0),pItems3);
                    } 
                }
                if(array[i,j]==6){
                    SeteadoBordes(SwampMap,tile,i,j);

                    TileBase pItems = nature[0];
                    TileBase pItems3 = nature[7];

                    TileBase treeLog = driedTreeAndRocks[0];
                    TileBase treeShadow = driedTreeAndRocks[1];
                    TileBase treeBush = driedTreeAndRocks[2]; 
                    TreeSet(2,i,j,treeLog,treeShadow,treeBush);

                    if(Random.Range(0,natureProb)==0){
                        Nature.SetTile(new Vector3Int(i,j,0),pItems);
                    }
                    if(1==Random.Range(0,natureProb)){
                        Nature.SetTile(new Vector3Int(i,j,0),pItems3);
                    } 
                }
            }
        }
    }
    /// <summary>
    /// Places a tree 2 cells wide and 4 tall with its lower-left cell at (i,j): the log goes on
    /// Nature, the shadow to its right on NatureNotCollider, and six bush tiles cover columns i and
    /// i+1 in rows j+1 to j+3. It fires when a roll over natureProb*3 equals index. For natureProb
    /// 50 that is 1 in 150 for any index below 150. A log already placed one or two cells to the
    /// left blocks it.
    /// </summary>
    private void TreeSet(int index, int i, int j, TileBase treeLog, TileBase treeShadow, TileBase treeBush ){
        if(index==Random.Range(0,natureProb*3)
            && Nature.GetTile(new Vector3Int(i-2,j,0))==null 
            && Nature.GetTile(new Vector3Int(i-1,j,0))==null 
            && NatureNotColliderUp.GetTile(new Vector3Int(i,j+3,0))==null){
                Nature.SetTile(new Vector3Int(i,j,0),treeLog);
                NatureNotCollider.SetTile(new Vector3Int(i+1,j,0),treeShadow);


                NatureNotColliderUp.SetTile(new Vector3Int(i,j+1,0),treeBush);
                NatureNotColliderUp.SetTile(new Vector3Int(i+1,j+1,0),treeBush);

                NatureNotColliderUp.SetTile(new Vector3Int(i,j+2,0),treeBush);
                NatureNotColliderUp.SetTile(new Vector3Int(i+1,j+2,0),treeBush);

                NatureNotColliderUp.SetTile(new Vector3Int(i,j+3,0),treeBush);
                NatureNotColliderUp.SetTile(new Vector3Int(i+1,j+3,0),treeBush);
        }
    }
    /// <summary>
    /// Paints the 3 by 3 block centred on (i,j), so each biome layer reaches one cell past its own
    /// cells and overlaps the neighbouring biomes.
    /// </summary>
    private void SeteadoBordes(Tilemap tilemap, TileBase tile, int i, int j){
        tilemap.SetTile(new Vector3Int(i,j,0),tile);

        tilemap.SetTile(new Vector3Int(i+1,j,0),tile); 
        tilemap.SetTile(new Vector3Int(i+1,j+1,0),tile);
        tilemap.SetTile(new Vector3Int(i,j+1,0),tile);
        
        tilemap.SetTile(new Vector3Int(i-1,j,0),tile); 
        tilemap.SetTile(new Vector3Int(i-1,j-1,0),tile);
        tilemap.SetTile(new Vector3Int(i,j-1,0),tile);

        
        tilemap.SetTile(new Vector3Int(i-1,j+1,0),tile);
        tilemap.SetTile(new Vector3Int(i+1,j-1,0),tile);
    }

    /// <summary>
    /// Joins values with commas and rows with AppendLine. The 2 by 2 map [[0,2],[3,3]] gives "0,2",
    /// a newline, then "3,3", with no trailing newline.
    /// </summary>
    string ArrayToString(int[,] array){

        StringBuilder stringBuilder = new StringBuilder();

        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < n; j++)
            {
                stringBuilder.Append(array[i,j].ToString());
                // Agrega una coma después de cada elemento, excepto el último
                if (j < n - 1)
                {
                    stringBuilder.Append(",");
                }
            }
            // Agrega una nueva línea al final de cada fila, excepto la última
            if (i < n - 1)
            {
                stringBuilder.AppendLine();
            }
        }
        return stringBuilder.ToString();


        
    }

    /// <summary>
    /// Splits on '\n' only. A trailing '\r' left by a platform newline is accepted by int.Parse as
    /// whitespace. Expects at least n rows of n values.
    /// </summary>
    int[,] StringToArray(string mapString)
    {
        string[] rows = mapString.Split('\n');

        int[,] array = new int[n, n];

        for (int i = 0; i < n; i++)
        {
            string[] elements = rows[i].Split(',');

            for (int j = 0; j < n; j++)
            {
                array[i, j] = int.Parse(elements[j]);
            }
        }

        return array;
    }

    /// <summary>
    /// Returns true when (x,y) is a random point or lies on one of its diagonals fewer than
    /// indiceDeProb steps away. The point is redrawn on every call. With indiceDeProb 1 only an
    /// exact hit counts, about 1 in n*n, or 1 in 10000 for n 100.
    /// </summary>
    bool LazyBoolFill(int x, int y) {

        int randomX = Random.Range(0,n);
        int randomY = Random.Range(0,n);

        for(int i = 0; i<indiceDeProb; i++){
            if(x == randomX && y == randomY || x == randomX-i && y==randomY-i || x == randomX+i && y==randomY+i || x == randomX+i && y==randomY-i || x == randomX-i && y==randomY+i){
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Takes the cell and its neighbours at i-1, i+1, j+1 and j-1. When spread is true, a 0 cell
    /// takes the first nonzero code, checked in the order i-1, j-1, j+1, i+1. A nonzero cell is
    /// returned unchanged.
    /// </summary>
    int FloodFill(int actual, int izq, int der, int arr, int abj){
        
        // The integer Random.Range excludes its upper bound. With indiceDeProb 1 the roll is
        // always 0 and 1/2 is 0, so spread is always true. With 4 it is true for rolls 2 and 3,
        // half the time. A number is drawn even for nonzero cells.
        bool spread =  Random.Range(0,indiceDeProb) >= indiceDeProb/2;

        if(actual==0){
            if( izq!=0 & spread)
                return izq;
            else if( abj!=0 & spread)
                return abj;
            else if( arr!=0 & spread)
                return arr;
            else if( der!=0 & spread)
                return der;
            else
                return actual;
        }
        else
            return actual;
    }
}
