/*
 * Computes a 0-to-1 progress fraction toward a hero's next unit or powerup upgrade. It compares
 * owned materials and tokens with the upgrade cost and weights each part by its share of the total
 * amount needed. Only the first material entry and the first token entry of the cost are
 * considered.
 */
using Lanes;
using ServiceMessages;
using System;
using UnityEngine;
using Model;

public static class FillBarRequeriments 
{
	public enum Type {Unit, Powerup};

	public static float fillBar(string hero_name, Type type) {
		Upgrade upgrade = Model.Unit.FindUpgrade(hero_name, PlayerProfile.Instance.data, Content.Parser);
		Bundle cost = null;

		switch (type) {
		case Type.Unit:
			cost = upgrade.cost;
			break;
		case Type.Powerup:
			cost = upgrade.powerup_cost;
			break;
		}

        // When the chosen type has no cost, the bar is empty.
        if(cost == null)
        {
            return 0f;
        }

		int haveMaterials = 0;
		int neededMaterials = 0;
		if(cost.materials.Count != 0){
			string materialId = cost.materials[0].id;
			haveMaterials = PlayerProfile.Instance.data.GetNumMaterials(Content.Parser, materialId);
			neededMaterials = cost.materials[0].quantity;
		}

		int haveTokens = 0;
		int neededTokens = 0;
		if(cost.tokens.Count != 0){
			// Owned tokens are counted by hero name, not by any id in the cost entry.
			haveTokens = PlayerProfile.Instance.data.GetNumTokens(Content.Parser, hero_name);
			neededTokens = cost.tokens[0].quantity;
		}

		float percenTokens = ((neededTokens == 0)? 0 : ((float)haveTokens/neededTokens));
		float percenMaterials = ((neededMaterials == 0)? 0 : ((float)haveMaterials/neededMaterials));
		// Example: 30 materials and 10 tokens needed gives weights 0.75 and 0.25; owning 15 and 10
		// yields 0.75*0.5 + 0.25*1 = 0.625. With nothing needed the bar stays at 0.
		float materialsWeight = (neededMaterials + neededTokens == 0) ? 0 : neededMaterials / ((float)neededMaterials + neededTokens);
		float tokensWeight = 1 - materialsWeight;
        
        // Clamping keeps a surplus of one resource from making up for a lack of the other. For
        // example, owning 40 of 20 needed tokens counts as 1.
        if (percenTokens > 1)
            percenTokens = 1;

        if (percenMaterials > 1)
            percenMaterials = 1;

        return  (tokensWeight * percenTokens) + (materialsWeight * percenMaterials);
	}

}
