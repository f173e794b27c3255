/*
 * Chooses the next wave definition from a given level definition.
 */
using UnityEngine;

interface StarStrike_WaveResolver {

    StarStrike_WaveDefinition ResolveNextWave (StarStrike_LevelDefinition levelDef);

}
