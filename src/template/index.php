<?php // {{ProjVar}}: start page
header("Location: default.php"); ?>
