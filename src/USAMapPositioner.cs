using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class USAMapPositioner : MonoBehaviour {
	
	public TextAsset file;
	/// <summary>
	/// Positions map children from a comma-separated text asset. RepositionStates first builds a
	/// key-to-offsets dictionary from the file, then takes each child's key from its name and
	/// copies the offsets to UIGrid components on the child and its "Icon" and "Resource" children.
	/// </summary>
	string[] lines;
	public struct VecValues{
		
		public Vector2 pos;
		public Vector2 icopos;
		public Vector2 respos;
	}
	Dictionary<string,VecValues> countries = new Dictionary<string,VecValues>();
	
	public void RepositionStates()
	{
		countries.Clear();
		
		// Read the file and clean it up
		string fd = file.text;
		// A trailing '\r' on Windows line endings is tolerated, because NumberStyles.Float allows
		// trailing white space.
		lines = fd.Split( new char[] {'\n'} );
		
		// Create dictionary of vectors
		VecValues vec;
		vec = new VecValues();

		Vector2 pos = Vector2.zero;
		Vector2 icopos = Vector2.zero;
		Vector2 respos = Vector2.zero;

		foreach(string s in lines){
			
			if(s.Trim() != ""){
				// Columns 0, 1-2, 4-5 and 7-8 are used, and columns 3 and 6 are skipped. A line
				// with fewer than nine fields throws. A field that fails to parse leaves that
				// coordinate at 0.
				string[] s1 = s.Split(new char[] {','} );
				string key = s1[0];
				float.TryParse(s1[1],NumberStyles.Float,CultureInfo.InvariantCulture,out pos.x);
				float.TryParse(s1[2],NumberStyles.Float,CultureInfo.InvariantCulture,out pos.y );
				float.TryParse(s1[4],NumberStyles.Float,CultureInfo.InvariantCulture,out icopos.x );
				float.TryParse(s1[5],NumberStyles.Float,CultureInfo.InvariantCulture,out icopos.y );
				float.TryParse(s1[7],NumberStyles.Float,CultureInfo.InvariantCulture,out respos.x );
				float.TryParse(s1[8],NumberStyles.Float,CultureInfo.InvariantCulture,out respos.y );
				
				Debug.Log(s + " - " + key + " : " + pos);
				Debug.Log("respos " + respos);
				Debug.Log("icopos " + icopos);
				
				vec.pos = pos;
				vec.icopos = icopos;
				vec.respos = respos;
				// Because VecValues is a struct, Add stores a copy, so reusing vec for each line
				// is safe. A repeated key throws ArgumentException.
				countries.Add(key,vec);
			}
		}
		
		for(int i = 0 ; i < this.transform.childCount; i++){
			
			// Parse the names
			Transform child = this.transform.GetChild(i);
			string name = child.name;
			string[] s11 = name.Split(new char[] {'_'} );
			// The key is the text after the first underscore, so "Map_07" gives "07". A child name
			// with no underscore throws.
			string key = s11[1]; //country id
			VecValues v;
			v = new VecValues();
			
			// Set the positions of the state map
			if(countries.TryGetValue(key,out v)){
				
				// country pos
				UIGrid g = child.GetComponent<UIGrid>();
				g.OffsetX = v.pos.x;
				g.OffsetY = v.pos.y;
				
				// icon pos
				Transform t = child.FindChild("Icon");
				if(t != null){
					UIGrid g2 = t.gameObject.GetComponent<UIGrid>();
					g2.Offset = v.icopos;
				}
				
				// resource pos
				Transform t2 = child.FindChild("Resource");
				if(t2 != null){
					UIGrid g3 = t2.gameObject.GetComponent<UIGrid>();
					g3.Offset = v.respos;
				}
			}
			else{
				Debug.Log("No position found for " + key);
			}
		}
	}
}
