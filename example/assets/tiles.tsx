<?xml version="1.0" encoding="UTF-8"?>
<tileset version="1.10" name="tiles" tilewidth="16" tileheight="16" tilecount="8" columns="8">
 <image source="tiles.png" width="128" height="16"/>
 <tile id="0">
  <animation>
   <frame tileid="4" duration="100"/>
   <frame tileid="5" duration="100"/>
   <frame tileid="6" duration="100"/>
   <frame tileid="7" duration="100"/>
  </animation>
 </tile>
 <tile id="1">
  <properties>
   <property name="palette" type="int" value="1"/>
   <property name="flags" type="int" value="1"/>
  </properties>
 </tile>
 <tile id="2">
  <properties>
   <property name="actor" value="hero"/>
  </properties>
 </tile>
</tileset>
