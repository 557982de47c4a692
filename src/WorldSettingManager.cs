/*
 * Copies the text of three input fields into PlayerPrefs under "MapSize", "MapName" and "MapSeed",
 * the keys the map generator reads in Awake. Each public method handles one field and saves at
 * once.
 */
using TMPro;
using UnityEngine;

public class WorldSettingManager : MonoBehaviour
{
    [SerializeField] private TMP_InputField size;
    [SerializeField] private TMP_InputField wrldName;
    [SerializeField] private TMP_InputField seed;
    
    void Start()
    {
        // Only the size field is checked here.
        if (size == null)
        {
            Debug.LogError("No se ha asignado el TMP_InputField en el Inspector.");
        }
    }
    private void ObtenerTextoDeInputField(TMP_InputField texto, string tipo)
    {
        string textoDelInputField = texto.text;

        // tipo selects the key. An unmatched value writes nothing, but PlayerPrefs is still saved.
        if(tipo == "size"){
            PlayerPrefs.SetString("MapSize",textoDelInputField);
        }if(tipo == "name"){
                        
            PlayerPrefs.SetString("MapName",textoDelInputField);
        }if(tipo == "seed"){
            
            PlayerPrefs.SetString("MapSeed",textoDelInputField);
        }

        PlayerPrefs.Save();
    }

    public void ObtenerTextoBotonSize(){
        ObtenerTextoDeInputField(size, "size");
    }
    public void ObtenerTextoBotonName(){
        ObtenerTextoDeInputField(wrldName, "name");
    }
    public void ObtenerTextoBotonSeed(){
        ObtenerTextoDeInputField(seed, "seed");
    }

    
}
