using System;
using System.Text;
using System.Collections.Generic;
using LitJson;
using Evsarix;

namespace EvsarixPlugin
{
	public class Offers : OfferWallPlugin, SynchronizePlugin
	{
		private const string OffersClassPath = "com/tordavex/evsarix/unity/OffersInterface";
		
		private VariableProvider config;
		private TakeoverDelegate takeoverDelegate;
		private bool showing;
		
		private void ShowOfferWall( string title, string desc, string error, string[] titles, string[] zones, string[] images, int ncount )
		{
			#if UNITY_ANDROID
			if( UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android )
			{
				IntPtr classPtr = UnityEngine.AndroidJNI.FindClass(Offers.OffersClassPath);
				IntPtr methodPtr = UnityEngine.AndroidJNI.GetStaticMethodID(classPtr, "showOfferWall", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
				
				StringBuilder sb = new StringBuilder();
				for( int i = 0; i < ncount; ++i )
				{
					if( i != 0 )
						sb.Append( ";" );
					sb.Append( titles[i] );
					sb.Append( "," );
					sb.Append( zones[i] );
					sb.Append( "," );
					sb.Append( images[i] );
				}
				
				UnityEngine.jvalue [] list = new UnityEngine.jvalue[4];
				list[0].l = new UnityEngine.AndroidJavaObject("java.lang.String", title ).GetRawObject();
				list[1].l = new UnityEngine.AndroidJavaObject("java.lang.String", desc ).GetRawObject();
				list[2].l = new UnityEngine.AndroidJavaObject("java.lang.String", error ).GetRawObject();
				list[3].l = new UnityEngine.AndroidJavaObject("java.lang.String", sb.ToString() ).GetRawObject();
				UnityEngine.AndroidJNI.CallStaticVoidMethod(classPtr, methodPtr, list);
			}
			#endif
		}
		
		private void GetOfferTakeoverZone( StringBuilder output, int ncount )
		{
			#if UNITY_ANDROID
			if( UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android )
			{
				IntPtr classPtr = UnityEngine.AndroidJNI.FindClass(Offers.OffersClassPath );
				IntPtr methodPtr = UnityEngine.AndroidJNI.GetStaticMethodID(classPtr, "getZone", "()Ljava/lang/String;");
				
				output.Append( UnityEngine.AndroidJNI.CallStaticStringMethod( classPtr, methodPtr, new UnityEngine.jvalue[]{} ) );
			}
			#endif
		}
		
		public void Initialize( VariableProvider data )
		{
			config = data;
		}
		
		public void Reconfigure( VariableProvider data )
		{
			config = data;
		}
		
		public int GetOfferCount()
		{
			JsonData list = (JsonData)config.Get("offeringItems");
			if( list == null )
			{
				Manager.LogError( "No OfferWall entries available." );
				return 0;
			}
			
			JsonData zones = (JsonData)Manager.GetPluginConfig("mediation").Get("takeovers");
			int count = 0;
			
			for( int i = 0; i < list.Count; ++i )
			{
				JsonData element = list[i];
				string zone = element["zone"].ToString();
				count += GetOfferCountForZone( zone );
			}
			
			return count;
		}
		
		public int GetOfferCountForZone( string name )
		{
			JsonData zones = (JsonData)Manager.GetPluginConfig("mediation").Get("takeovers");
			int count = 0;
			
			JsonData entry = zones[name];
			IList<string> plugins = entry.GetKeys();
			foreach( string key in plugins )
			{
				if( key != "none" )
				{
					JsonData tweight = entry[key];
					if( tweight.ToFloat() > 0f )
						++count;
				}
			}
			
			return count;
		}
		
		public void ShowOfferWall( TakeoverDelegate del )
		{	
			JsonData messages = (JsonData)config.Get("messages");
			if( messages == null )
			{
				Manager.LogError("No messages defined for OfferWall" );
				return;
			}
			
			JsonData list = (JsonData)config.Get("offeringItems");
			if( list == null )
			{
				Manager.LogError( "No OfferWall entries to display." );
				return;
			}
			
			List<JsonData> filter = new List<JsonData>();
			for( int i = 0; i < list.Count; ++i )
			{
				JsonData element = list[i];
				string zone = element["zone"].ToString();
				if( GetOfferCountForZone( zone ) > 0 )
					filter.Add( element );
			}
			
			string[] titles = new string[filter.Count];
			string[] zones = new string[filter.Count];
			string[] images = new string[filter.Count];
			
			int index = 0;
			foreach( JsonData element in filter )
			{
				titles[index] = element["title"].ToString();
				zones[index] = element["zone"].ToString();
				images[index] = element.HasKey("image") ?
					element["image"].ToString() : string.Empty;
				++index;
			}
			
			this.takeoverDelegate = del;
			if( filter.Count == 1 )
			{
				Manager.Log( "Showing only available offer: " + zones[0]);
				ShowOffers( zones[0] );
				return;
			}
			
			string title = messages.HasKey("title") ?
				messages["title"].ToString() : string.Empty;
			
			string desc = messages.HasKey("description") ?
				messages["description"].ToString() : string.Empty;
			
			string error = messages.HasKey("errorMessage") ?
				messages["errorMessage"].ToString() : string.Empty;
			
			this.ShowOfferWall( title, desc, error, titles, zones, images, filter.Count );
			
			this.showing = true;
		}
		
		private void ShowOffers( string zone )
		{
			List<string> exclusions = new List<string>();
			exclusions.Add("none");
			
			Manager.LoadTakeover( zone, this.takeoverDelegate, exclusions, true );
			this.takeoverDelegate = null;
			this.showing = false;
		}
		
		public void Synchronize( float delta )
		{
			if( this.showing )
			{
				StringBuilder output = new StringBuilder(128);
				GetOfferTakeoverZone( output, output.Capacity);
				
				string zone = output.ToString();
				if( zone != string.Empty )
				{
					ShowOffers( zone );
				}
			}
		}
	}
}
